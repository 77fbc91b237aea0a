/*
 * Lets the player pick items from their own inventory for a purpose the caller supplies, showing
 * the hovered item's name and description and tinting the window images. Initialize wires the
 * ContainerList's click, hover and post-process events to this screen, and Activate binds the list
 * to the player's inventory each time the screen opens. Callers plug in behaviour through
 * onItemClick, SetItemCheck and additionalDescriptionCallback, and Deactivate clears all three, so
 * they must be set again after every opening. Hover drives both the details panel and hoveredItem,
 * which the hotkey and removal buttons in HandleInput act on.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemSelect : MenuScreen
{
    public ContainerList playerList;

    /// <summary>
    /// Item shown in the details panel; SelectItem sets it, and null means the empty "No item"
    /// state.
    /// </summary>
    public BaseItem _selectedItem;

    public Text heading;
    public Text itemName;
    public Text itemDescription;

    public Color highlightedColor = Color.white;
    public Color dehighlightedColor = Color.white;

    /// <summary>
    /// Item under the pointer, cleared on hover exit and on every Activate; HandleInput applies
    /// hotkeys and removal to it.
    /// </summary>
    protected BaseItem hoveredItem;

    public delegate void ItemClickCallback( Container container, BaseItem item );
    public ItemClickCallback onItemClick;

    public delegate bool ItemCheckCallback( BaseItem item );
    /// <summary>
    /// Optional filter whose rejected entries PostProcessListItem labels red; when it is null every
    /// entry is shown white.
    /// </summary>
    protected ItemCheckCallback _itemCheck;

    public List<Image> windowImages;

    public delegate string DescriptionCallback(BaseItem item);
    public DescriptionCallback additionalDescriptionCallback;
    
    public override void Initialize( IngameMenu context )
    {
        base.Initialize(context);
        
        playerList.Initialize();
        playerList.postProcessCallback += PostProcessListItem;

        playerList.onItemClicked += OnItemClicked;

        playerList.onItemHover += OnItemHover;

        // Starts the panel in its empty state with the dehighlighted colour before any hover has
        // happened.
        SelectItem(null);
    }

    /// <summary>
    /// Runs once per list entry; only InventoryListItem entries that hold an item are recoloured,
    /// and any other entry is left as it is.
    /// </summary>
    public void PostProcessListItem( BaseListItem<BaseItem> list_item )
    {
        InventoryListItem inventory_item = list_item as InventoryListItem;
        if(inventory_item == null)
        {
            return;
        }

        if(list_item.GetItem() == null)
        {
            return;
        }

        if(_itemCheck != null && _itemCheck( list_item.GetItem() ) == false)
        {
            inventory_item.label.color = Color.red;
        }else
        {
            inventory_item.label.color = Color.white;
        }
    }

    public override void Think(  )
    {
    }

    public void SetItemCheck( ItemCheckCallback item_check )
    {
        _itemCheck = item_check;
        // The list is repositioned after the check changes, because entry colours come from
        // PostProcessListItem reading _itemCheck.
        playerList.RepositionItems();
    }
    
    public override void Activate()
    {
        base.Activate();
        hoveredItem = null;
        playerList.Activate();
        // The container is bound again on every activation, after the list itself has been
        // activated.
        playerList.SetContainer( Globals.GetInstance().GetPlayer().GetInventory() );
    }

    public override bool Deactivate(  )
    {
        playerList.Deactivate();
        _itemCheck = null;
        onItemClick = null;
        additionalDescriptionCallback = null;
        return base.Deactivate();
    }

    public void OnItemHover(BaseListItem<BaseItem> list_item, bool hover)
    {
        if (hover)
        {
            SelectItem(list_item.GetItem());
            hoveredItem = list_item.GetItem();
        }
        else
        {
            SelectItem(null);
            hoveredItem = null;
        }
    }

    /// <summary>
    /// Only the left button reaches onItemClick, and the list is refreshed afterwards so it shows
    /// the container as the callback left it.
    /// </summary>
    public virtual void OnItemClicked(BaseListItem<BaseItem> list_item, PointerEventData.InputButton button)
    {
        if (button == PointerEventData.InputButton.Left)
        {
            if (onItemClick != null)
            {
                onItemClick(playerList.GetContainer(), list_item.GetItem());
            }

            playerList.Refresh();
        }
    }

    public void SelectItem( BaseItem item )
    {

        _selectedItem = item;

        if ( _selectedItem == null )
        {
            itemName.text = "No item";
            itemDescription.text = "No item selected";
            foreach( Image uiimage in windowImages )
            {
                uiimage.color = dehighlightedColor;
            }

        }else
        {
            itemName.text = item.GetItemName();
            itemDescription.text = item.GetDescription();

            if(additionalDescriptionCallback != null)
            {
                // Text from the callback is appended after a blank line, so it sits below the
                // item's own description.
                itemDescription.text += "\n\n" + additionalDescriptionCallback(item);
            }

            foreach( Image uiimage in windowImages )
            {
                uiimage.color = highlightedColor;
            }

        }
    }

    public override void OnReceiveFocus(  )
    {
        SetInputFocus(playerList);
    }

    public override bool HandleInput()
    {
        // Both Cancel and Interact (the latter only without a joystick) close through the owning
        // IngameMenu rather than through this screen's own Deactivate.
        if( GameInput.GetInstance().GetButtonDown( "Cancel" ) )
        {
            _context.Deactivate();

        }else if( GameInput.GetInstance().GetButtonDown( "Interact" ) && !GameInput.GetInstance().joystickActive)
        {
            _context.Deactivate();

        }

        if( GameInput.GetInstance().GetButtonDown( "Reload" ))
        {
            playerList.GetContainer().RemoveItem(hoveredItem, true);
            playerList.Refresh();
        }

        // Hotkey N assigns the hovered item to zero-based slot N-1, so "Hotkey 1" is slot 0 and
        // "Hotkey 9" is slot 8. Only the first pressed button in this chain is handled per call.
        if (hoveredItem != null)
        {
            if (GameInput.GetInstance().GetButtonDown("Hotkey 1"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 0);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 2"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 1);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 3"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 2);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 4"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 3);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 5"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 4);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 6"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 5);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 7"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 6);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 8"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 7);
                playerList.Refresh();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 9"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 8);
                playerList.Refresh();
            }
        }
        // Always returns false, whatever input was handled.
        return false;
    }

}
