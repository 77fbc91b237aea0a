/*
 * Picks one of a list of alternative objects with the dungeon random source, shows it and hides
 * the rest; Finalize then destroys the ones not chosen. OnRandomizeLayout must run before
 * Finalize, since both read the stored index. Null entries and entries that refer to the chosen
 * object are left alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LayoutRandomizer : MonoBehaviour {
    public List<GameObject> objects;

    protected int _selectedIndex;

    public void OnRandomizeLayout() {
        _selectedIndex = Globals.GetInstance().GetDungeonRandom().Range(0, objects.Count);
        for (int i = 0; i < objects.Count; ++i) {
            if (_selectedIndex == i) {
                if (objects[i] != null) {
                    objects[i].SetActive(true);
                }
            }
            else {
                // Entries that refer to the same object as the chosen one are skipped, so a
                // duplicate reference cannot hide the selection.
                if (objects[i] != null && objects[i] != objects[_selectedIndex]) {
                    objects[i].SetActive(false);
                }
            }
        }
    }

    public void Finalize() {
        for (int i = 0; i < objects.Count; ++i) {
            if (_selectedIndex != i) {
                if (objects[i] != null && objects[i] != objects[_selectedIndex]) {
                    // Uses the same checks as the hide step, so the chosen object and any
                    // duplicate references to it survive.
                    Destroy(objects[i].gameObject);
                }
            }
        }
    }
}
