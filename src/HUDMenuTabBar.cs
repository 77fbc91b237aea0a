/*
 * Builds the row of menu tabs and lays it out. Initialize hides the template, clears the list and
 * clones the template once for each tab definition of the in-game menu. LateUpdate then
 * repositions the tabs left to right every frame, because their widths animate. It also shows the
 * previous and next buttons only while the in-game menu is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class HUDMenuTabBar : MonoBehaviour {
    protected List<HUDMenuTab> _tabs;
    public HUDMenuTab itemTemplate;
    protected IngameMenu _ingameMenu;
    public ButtonText previousMenuButton;
    public ButtonText nextMenuButton;


    public void LateUpdate() {
        // _tabs stays null until Initialize runs, so it also serves as the initialized flag.
        if (this._tabs != null) {
            this.UpdateTabs();
            if (!this._ingameMenu.IsActive()) {
                this.previousMenuButton.gameObject.SetActive(false);
                this.nextMenuButton.gameObject.SetActive(false);
            } else {
                this.previousMenuButton.gameObject.SetActive(true);
                this.nextMenuButton.gameObject.SetActive(true);
            }
        }
    }

    public void Initialize(IngameMenu ingame_menu) {
        this._ingameMenu = ingame_menu;
        // The template stays inactive; only the clones are switched on, in AddTab.
        this.itemTemplate.gameObject.SetActive(false);
        this._tabs = new List<HUDMenuTab>();
        // Runs on a list that was just created, so here it removes nothing.
        this.Clear();
        foreach (IngameMenu.MenuTab tab in this._ingameMenu.tabDefinitions) {
            this.AddTab(tab);
        }
        this.UpdateTabs();
    }

    public void UpdateTabs() {
        // Running x offset: each tab starts where the previous one ends, plus a 4-unit gap. For
        // example, widths 100 and 80 place the tabs at 0 and 104.
        float num = 0f;
        foreach (HUDMenuTab tab in this._tabs) {
            Vector3 localPosition = tab.transform.localPosition;
            localPosition.x = num;
            tab.transform.localPosition = localPosition;
            num += tab.GetWidth() + 4f;
        }
    }

    public void Clear() {
        foreach (HUDMenuTab tab in this._tabs) {
            // Destroy only takes effect at frame end, so the tab is also detached and deactivated
            // to leave the layout and rendering at once.
            UnityEngine.Object.Destroy(tab.gameObject);
            tab.transform.transform.SetParent(null);
            tab.gameObject.SetActive(false);
        }
        this._tabs.Clear();
    }

    public void AddTab(IngameMenu.MenuTab tab_def) {
        GameObject gameObject = UnityEngine.Object.Instantiate(this.itemTemplate.gameObject);
        // The clone's local scale, rotation and position are copied from the template explicitly
        // after it is parented.
        gameObject.transform.SetParent(this.itemTemplate.transform.parent);
        HUDMenuTab component = gameObject.GetComponent<HUDMenuTab>();
        // Initialize runs while the clone is still inactive, because it was copied from the
        // inactive template.
        component.Initialize(tab_def);
        component.transform.localScale = this.itemTemplate.transform.localScale;
        component.transform.localRotation = this.itemTemplate.transform.localRotation;
        component.transform.localPosition = this.itemTemplate.transform.localPosition;
        gameObject.gameObject.SetActive(true);
        this._tabs.Add(component);
    }
}
