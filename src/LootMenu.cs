/*
 * Runs a two-pane transfer screen between the player's inventory and another container, moving
 * items by click and showing details of the hovered one. Both ContainerLists share TransferItem
 * for clicks and OnItemHover for hovers, and a move always goes to whichever list the clicked
 * entry did not come from. SetOtherContainer needs the player list already bound, which Activate
 * does while also resetting the category, sort overrides and verifyItemCallback. Large stacks go
 * through a slider popup whose state lives in moveTarget and popupSlider until ConfirmMove or
 * CloseMovePopup. Closing is refused while either side exceeds its slot limit, and subclasses hook
 * in through VerifyTransfer, FinalizeTransfer, CanUseInPlace and ConstrainCount.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LootMenu : MenuScreen
{

    /// <summary>
    /// Item last reported by OnItemHover. A hover-exit event that still carries an entry keeps that
    /// entry's item here, and HandleInput drops items and assigns hotkeys through it.
    /// </summary>
    public BaseItem _selectedItem;
    public ContainerList playerList;
    public ContainerList containerList;

    /// <summary>
    /// Stack being split by the move popup; it is set when the popup opens and cleared only at the
    /// end of a completed ConfirmMove.
    /// </summary>
    public BaseItem moveTarget;
    /// <summary>
    /// Slider of the open move popup, read by ConfirmMove and set to null by CloseMovePopup.
    /// </summary>
    public PopupSlider popupSlider;

    public Text itemName;
    public Text itemDescription;

    public List<Image> windowImages;

    /// <summary>
    /// Category filter shared by both lists; it is reset to Auto on each Activate and stepped by
    /// the category buttons.
    /// </summary>
    private BaseItem.ItemCategory currentCategory = BaseItem.ItemCategory.Auto;

    public delegate bool TransferCallback( BaseItem item, int count, Container source, Container destination );
    /// <summary>
    /// Optional veto over transfers. It is cleared on both Activate and Deactivate, so it has to be
    /// set after the screen opens.
    /// </summary>
    public TransferCallback verifyItemCallback;

    public Color highlightedColor = Color.white;
    public Color dehighlightedColor = Color.white;

    public override void Initialize( IngameMenu context )
    {
        base.Initialize(context);

        playerList.Initialize();
		playerList.onItemClicked += TransferItem;
		containerList.onItemClicked += TransferItem;

        playerList.onItemHover += OnItemHover;
        containerList.onItemHover += OnItemHover;

        containerList.Initialize();
    }

    public virtual void SetOtherContainer( Container container )
    {
        // AutoLoot runs before the other list is bound, called on the player's inventory with the
        // new container as its argument.
        playerList.GetContainer().AutoLoot(container);
        containerList.SetContainer( container );
        SetInputFocus( containerList );

        if( containerList.GetContainer() != null && containerList.GetContainer().onLootingStarted != null)
        {
            // Each side's onLootingStarted receives the opposite container, so both sides learn
            // which container they are trading with.
            containerList.GetContainer().onLootingStarted.Invoke( playerList.GetContainer() );
        }

        if( playerList.GetContainer() != null && playerList.GetContainer().onLootingStarted != null)
        {
            playerList.GetContainer().onLootingStarted.Invoke( containerList.GetContainer() );
        }
    }

    public override void Activate(  )
    {
        base.Activate();
        playerList.SetContainer( Globals.GetInstance().GetPlayer().GetInventory() );
        containerList.sortCallbackOverride = null;
        playerList.sortCallbackOverride = null;
        verifyItemCallback = null;
        currentCategory = BaseItem.ItemCategory.Auto;
        playerList.SetItemCategory( currentCategory );
        containerList.SetItemCategory( currentCategory );
        OnItemHover(null, false);
        playerList.Activate();
        containerList.Activate();
    }

    public override bool Deactivate(  )
    {
        PopupManager popup_manager = Globals.GetInstance().popup;
        // A negative slotLimit means no cap; otherwise holding more items than slots keeps the
        // menu open. For example, slotLimit 10 with 11 items shows this popup. The other container
        // is only checked when the player's side passes.
        if( playerList.GetContainer().slotLimit >= 0 && playerList.GetContainer().GetItems().Count > playerList.GetContainer().slotLimit )
        {
            Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
            popup_manager.BeginPopup( "Overencumbered!" );
            popup_manager.AddWidget<PopupLabel>( string.Empty ).SetLabel( "You must remove some items from your inventory to continue." );
            popup_manager.AddWidget<PopupSpacer>( string.Empty );
            popup_manager.AddWidget<PopupButton>( string.Empty ).SetAlignment( TextAnchor.UpperRight ).SetHotkey( "Accept" ).SetLabel( "Okay" ).AddCallback(
                delegate(PopupButton button)
                {
                    popup_manager.ClosePopup();
                }
            );

            popup_manager.EndPopup();
            // Returning false refuses the close, so the looting-finished events and list
            // deactivation below do not run.
            return false;
        }else if( containerList.GetContainer().slotLimit >= 0 && containerList.GetContainer().GetItems().Count > containerList.GetContainer().slotLimit )
        {
            Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().errorSound, "notification" );
            popup_manager.BeginPopup( "Overencumbered!" );
            popup_manager.AddWidget<PopupLabel>( string.Empty ).SetLabel( "You must remove some items from the other container to continue." );
            popup_manager.AddWidget<PopupSpacer>( string.Empty );
            popup_manager.AddWidget<PopupButton>( string.Empty ).SetAlignment( TextAnchor.UpperRight ).SetHotkey( "Accept" ).SetLabel( "Okay" ).AddCallback(
                delegate(PopupButton button)
                {
                    popup_manager.ClosePopup();
                }
            );
            
            popup_manager.EndPopup();
            return false;
        }

        // The guard tests onLootingFinished, the handler that is invoked.
        if( containerList.GetContainer() != null && containerList.GetContainer().onLootingFinished != null)
        {
            containerList.GetContainer().onLootingFinished.Invoke( playerList.GetContainer() );
        }

        // The player's side is told after the other container, in the same order as
        // onLootingStarted.
        if( playerList.GetContainer() != null && playerList.GetContainer().onLootingFinished != null)
        {
            playerList.GetContainer().onLootingFinished.Invoke( containerList.GetContainer() );
        }

        playerList.Deactivate();
        containerList.Deactivate();
        containerList.sortCallbackOverride = null;
        playerList.sortCallbackOverride = null;
        verifyItemCallback = null;
        return base.Deactivate();
    }

    /// <summary>
    /// Allows every transfer by default; when verifyItemCallback is set, its answer decides.
    /// </summary>
    public virtual bool VerifyTransfer( BaseItem item, int count, Container source, Container destination )
    {
        if( verifyItemCallback != null )
        {
            return verifyItemCallback( item, count, source, destination );
        }
        return true;
    }

    /// <summary>
    /// Empty hook, called after left-click moves with the moved item, the count and both
    /// containers; the right-click use path does not call it.
    /// </summary>
    public virtual void FinalizeTransfer( BaseItem item, int count, Container source, Container destination )
    {
    }

    /// <summary>
    /// Gates right-click use; returning false makes right-click do nothing at all.
    /// </summary>
    public virtual bool CanUseInPlace()
    {
        return true;
    }

    /// <summary>
    /// Handles clicks from both lists: right-click uses the item and left-click moves it to the
    /// opposite container. The source is found through the entry's owning ContainerList, so the
    /// entry's context must be a ContainerList.
    /// </summary>
    public void TransferItem(BaseListItem<BaseItem> list_item, PointerEventData.InputButton button)
    {
        Container container = (list_item.GetContext() as ContainerList).GetContainer();
        Container dest;
        if (container == playerList.GetContainer())
        {
            dest = containerList.GetContainer();
        }
        else
        {
            dest = playerList.GetContainer();
        }
        if (button == PointerEventData.InputButton.Right)
        {
            if (!CanUseInPlace())
            {
                return;
            }
            if(!VerifyTransfer( list_item.GetItem(), 1, container, dest ))
            {
                return;
            }

            // Equipment clicked in the other container is used straight from there, which also
            // needs room in the player's inventory, tested below.
            if (list_item.GetItem() as BaseEquipment != null && container == containerList.GetContainer())
            {
                BaseEquipment test_item = list_item.GetItem() as BaseEquipment;
                BaseEquipment current_item = null;
                // Misc items have no single slot to displace, so no previous occupant is
                // remembered for them.
                if(test_item.GetEquipSlot() != EquipSlot.Misc)
                {
                    current_item = Globals.GetInstance().GetPlayer().GetEquipmentInSlot(test_item.GetEquipSlot());
                    
                }

                // The item is equipped only for this test. Stats are recalculated and
                // dest.CanAddItem is asked, then the item is unequipped, the earlier slot occupant
                // is re-equipped (finalized if it is a weapon) and stats are recalculated again.
                Globals.GetInstance().GetPlayer().Equip(test_item);
                Globals.GetInstance().GetPlayer().RecalculateStats();

                bool can_add = false;
                if(dest.CanAddItem(test_item, 1))
                {
                    can_add = true;
                }

                Globals.GetInstance().GetPlayer().Unequip(test_item);
                if(current_item != null)
                {
                    Globals.GetInstance().GetPlayer().Equip(current_item);

                    if(current_item as Weapon != null)
                    {
                        Globals.GetInstance().GetPlayer().FinalizeWeaponEquip(current_item as Weapon);
                    }
                }
                Globals.GetInstance().GetPlayer().RecalculateStats();

                if(!can_add)
                {
                    PromptCantMove();
                    return;
                }

                // For pooled items, AddItem's return value replaces test_item, and that instance
                // is unequipped if it is equipped and then used. A non-pooled item is used first
                // and then added.
                if(test_item.pooled)
                {
                    test_item = dest.AddItem(test_item, true) as BaseEquipment;
                    if (Globals.GetInstance().GetPlayer().IsEquipped(test_item))
                    {
                        Globals.GetInstance().GetPlayer().Unequip(test_item);
                    }

                    Globals.GetInstance().GetPlayer().UseItem(test_item);
                }else
                {
                    Globals.GetInstance().GetPlayer().UseItem(test_item);
                    dest.AddItem(test_item, true);
                }

                // A weapon gets FinalizeWeaponEquip after UseItem, as the restored weapon does
                // above.
                if(test_item as Weapon != null)
                {
                    Globals.GetInstance().GetPlayer().FinalizeWeaponEquip(test_item as Weapon);
                }

                RefreshDisplays();
            }else
            {
                // Anything else, including equipment already in the player's inventory, is used in
                // place.
                Globals.GetInstance().GetPlayer().UseItem(list_item.GetItem());
            }

            
        }else if (button == PointerEventData.InputButton.Left)
        {
            // Stays 1 unless a pooled stack is moved whole with Shift.
            int move_count = 1;
            // Room for one unit is checked first on every left-click path, so the stack and slider
            // moves fail here only when not a single unit fits.
            if(!dest.CanAddItem(list_item.GetItem(), 1))
            {
                PromptCantMove();
                return;
            }
            // Shift moves the full stack, and the veto is given pooledCount as the count even for
            // non-pooled items.
            if (Input.GetKey(KeyCode.LeftShift))
            {
                if(!VerifyTransfer( list_item.GetItem(), list_item.GetItem().pooledCount, container, dest ))
                {
                    return;
                }

                if(list_item.GetItem().pooled)
                {
                    // The count is captured before the loop, so the loop length is fixed at the
                    // starting stack size.
                    int count = list_item.GetItem().pooledCount;
                    for( int i = 0; i < count; ++ i )
                    {
                        dest.AddItem( list_item.GetItem(), true);
                    }
                    move_count = count;
                }else
                {
                    dest.AddItem( list_item.GetItem(), true);
                }
            }else
            {

                // Pooled stacks of more than five units open a slider instead of moving; a stack
                // of exactly five moves one unit per click.
                if(list_item.GetItem().pooled && list_item.GetItem().pooledCount > 5)
                {
                    // The veto is asked here with a count of 1, and again in ConfirmMove with the
                    // chosen count.
                    if(!VerifyTransfer( list_item.GetItem(), 1, container, dest ))
                    {
                        return;
                    }
                    HUD hud = Globals.GetInstance().GetDungeon().hud;
                    moveTarget = list_item.GetItem();
                    PopupManager popup_manager = Globals.GetInstance().popup;
                      
                    popup_manager.BeginPopup("Move");
                    popup_manager.AddWidget<PopupLabel>(string.Empty).SetLabel("Move how many\n" + moveTarget.GetItemName() + "?");
                    popup_manager.AddWidget<PopupSpacer>(string.Empty);
                    // For example, 20 units with 12 free stack places in dest and no
                    // ConstrainCount change gives a slider from 0 to 12 that starts at 12.
                    int max_count = moveTarget.pooledCount;
                    if(!dest.ignoreStackCaps)
                    {
                        max_count = Mathf.Min(max_count, dest.GetFreeStackCount(moveTarget.GetPrefab()));
                    }

                    max_count = ConstrainCount(moveTarget, dest, max_count);

                    popupSlider = popup_manager.AddWidget<PopupSlider>( string.Empty ).SetRange( 0, max_count ).SetValue( max_count ).AddCallback(
                        delegate(PopupSlider slider, int value)
                        {
                            OnMoveItemCountChanged(value);
                        }
                     );
                    popup_manager.AddWidget<PopupLabel>( string.Empty ).SetName( "item_count_label" );

                    popup_manager.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(
                        delegate(PopupButton popup_button)
                        {
                            ConfirmMove();
                        }
                    );

                    popup_manager.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Cancel").SetLabel("Cancel").AddCallback(
                        delegate(PopupButton popup_button)
                        {
                            CloseMovePopup();
                        }
                    );

                    // Fills item_count_label with the starting value before the popup is ended.
                    OnMoveItemCountChanged(max_count);
                      
                    popup_manager.EndPopup();
                    // Returns without FinalizeTransfer; ConfirmMove calls it once a count has been
                    // chosen.
                    return;
                }else
                {
                    if(!VerifyTransfer( list_item.GetItem(), 1, container, dest ))
                    {
                        return;
                    }
                }
                dest.AddItem( list_item.GetItem(), true);
            }
            // Reached by Shift moves and single-unit moves, with move_count still 1 unless a
            // pooled stack was moved whole.
            FinalizeTransfer(list_item.GetItem(), move_count, container, dest);
        }
    }

    public void PromptCantMove()
    {
        HUD hud = Globals.GetInstance().GetDungeon().hud;
        Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
        PopupManager popup_manager = Globals.GetInstance().popup;
              
        popup_manager.BeginPopup("Can't Move!");
        popup_manager.AddWidget<PopupLabel>(string.Empty).SetLabel("There's not enough room to move that item!");
        popup_manager.AddWidget<PopupSpacer>(string.Empty);

        popup_manager.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(
            delegate(PopupButton popup_button)
            {
                popup_manager.ClosePopup();
            }
        );

        popup_manager.EndPopup();
    }

    /// <summary>
    /// Hook for lowering the slider maximum further; the default keeps the stack-cap limit
    /// unchanged.
    /// </summary>
    public virtual int ConstrainCount(BaseItem item, Container destination, int current_max)
    {
        return current_max;
    }

    /// <summary>
    /// Setting popupSlider to null marks that no move popup is open.
    /// </summary>
    public void CloseMovePopup()
    {
        PopupManager popup_manager = Globals.GetInstance().popup;
        popupSlider = null;
        popup_manager.ClosePopup();
    }

    public void ConfirmMove()
    {

        // Returns early when no move popup has set a target.
        if(moveTarget == null)
        {
            return;
        }

        // The source is taken from the item's own container rather than from a list entry, and the
        // destination is then the opposite list, as in TransferItem.
        Container container = moveTarget.GetContainer();
        Container dest;
        if (container == playerList.GetContainer())
        {
            dest = containerList.GetContainer();
        }
        else
        {
            dest = playerList.GetContainer();
        }

        // Clamps the move to the current stack, so a slider value above pooledCount cannot move
        // more units than exist. For example, a slider at 12 with a stack now of 8 moves 8.
        int move_count = Mathf.Min(moveTarget.pooledCount, (int)popupSlider.GetValue());

        // The slider value has to be read first, because CloseMovePopup sets popupSlider to null.
        CloseMovePopup();

        if(!VerifyTransfer( moveTarget, move_count, container, dest ))
        {
            return;
        }

        for( int i = 0; i < move_count; ++ i )
        {
            dest.AddItem( moveTarget, true );
        }

        FinalizeTransfer(moveTarget, move_count, container, dest);

        // When the veto refuses, the method returns above this line and moveTarget keeps its
        // value.
        moveTarget = null;
    }

    public virtual void OnMoveItemCountChanged(int count)
    {
        PopupManager popup_manager = Globals.GetInstance().popup;
        PopupLabel popup = popup_manager.GetWidgetByName("item_count_label") as PopupLabel;
        if(popup != null)
        {
            popup.SetLabel( count + string.Empty );
        }
    }

    public override void Think(  )
    {

    }

    /// <summary>
    /// Refreshes both panes; the right-click equipment path calls this after its move.
    /// </summary>
    public virtual void RefreshDisplays()
    {
        playerList.Refresh();
        containerList.Refresh();
    }

    /// <summary>
    /// Updates the details panel. Activate calls this with a null entry and hover false, and the
    /// hover test then short-circuits before GetItem is reached.
    /// </summary>
    public void OnItemHover(BaseListItem<BaseItem> list_item, bool hover)
    {
        if (list_item != null)
        {
            _selectedItem = list_item.GetItem();
        } else
        {
            _selectedItem = null;
        }
        if (hover && list_item.GetItem() != null)
        {
            itemName.text = list_item.GetItem().GetItemName();
            itemDescription.text = list_item.GetItem().GetDescription();

            foreach( Image uiimage in windowImages )
            {
                uiimage.color = highlightedColor;
            }
        }
        else
        {
            itemName.text = "No item";
            itemDescription.text = "No item selected.";

            foreach( Image uiimage in windowImages )
            {
                uiimage.color = dehighlightedColor;
            }
        }
    }

    public void DropItem(BaseItem item)
    {
        // Dropping is handed to the owner of the item's container, so that owner must be set.
        item.GetContainer().owner.DropItem(item);
    }

    public override void OnReceiveFocus(  )
    {
    }

    public override bool HandleInput()
    {

        // Category changes are applied to both lists together so that they stay filtered alike.
        if(GameInput.GetInstance().GetButtonDown( "Next Category" ))
        {
            Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().moveCursorSound, "user_input" );
            currentCategory = Globals.GetInstance().GetNextItemCategory( currentCategory );
            playerList.SetItemCategory( currentCategory );
            containerList.SetItemCategory( currentCategory );

        }else if(GameInput.GetInstance().GetButtonDown( "Previous Category" ))
        {
            Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().moveCursorSound, "user_input" );
            currentCategory = Globals.GetInstance().GetPreviousItemCategory( currentCategory );
            playerList.SetItemCategory( currentCategory );
            containerList.SetItemCategory( currentCategory );
        }

        if( GameInput.GetInstance().GetButtonDown( "Drop Item" ) && _selectedItem != null)
        {
			// Only items in the player's inventory can be dropped. Any other item opens an error
			// popup and skips the rest of input handling for this call.
			if( _selectedItem.GetContainer( ) == playerList.GetContainer() )
			{
				DropItem( _selectedItem );
			}
			else
			{
				PopupManager popup_manager = Globals.GetInstance( ).popup;
				Globals.GetInstance( ).PlayGlobalSound( Globals.GetInstance( ).errorSound, "notification" );
				popup_manager.BeginPopup( "Can't Drop!" );
				popup_manager.AddWidget<PopupLabel>( string.Empty ).SetLabel( "You can only drop items that belong to you!" );
				popup_manager.AddWidget<PopupSpacer>( string.Empty );
				popup_manager.AddWidget<PopupButton>( string.Empty ).SetAlignment( TextAnchor.UpperRight ).SetHotkey( "Accept" ).SetLabel( "Okay" ).AddCallback(
					delegate( PopupButton button )
					{
						popup_manager.ClosePopup();
					}
				);

				popup_manager.EndPopup();
				return false;
			}
        }

        if( GameInput.GetInstance().GetButtonDown( "Cancel" ) )
        {
            CloseMenu();

        }else if( GameInput.GetInstance().GetButtonDown( "Interact" ) && !GameInput.GetInstance().joystickActive)
        {
            CloseMenu();

        }

        if(GameInput.GetInstance().joystickActive)
        {
            // Stick values beyond -0.5 or 0.5 select the left (player) or right (other) list, and
            // the sound plays only when focus actually moves.
            if(GameInput.GetInstance().GetAxisRaw( "Horizontal" ) < -0.5f)
            {
                if(!playerList.HasFocus())
                {
                    Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().moveCursorSound, "user_input" );
                    SetInputFocus( playerList );
                }
            }else if(GameInput.GetInstance().GetAxisRaw( "Horizontal" ) > 0.5f)
            {
                if(!containerList.HasFocus())
                {
                    Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().moveCursorSound, "user_input" );
                    SetInputFocus( containerList );
                }
            }
        }

        // Hotkey N assigns the selected item to zero-based slot N-1, and only items in the
        // player's inventory qualify. Only that entry's text is updated; the whole list is not
        // refreshed.
        if (_selectedItem != null && _selectedItem.GetContainer() == playerList.GetContainer())
        {
            if (GameInput.GetInstance().GetButtonDown("Hotkey 1"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 0);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 2"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 1);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 3"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 2);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 4"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 3);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 5"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 4);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 6"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 5);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 7"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 6);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 8"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 7);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
            else if (GameInput.GetInstance().GetButtonDown("Hotkey 9"))
            {
                Globals.GetInstance().GetPlayer().SetHotkey(_selectedItem, 8);
                playerList.GetListItemForItem(_selectedItem).UpdateText();
            }
        }
        
        // Always reports false.
        return false;
    }
}
