/*
 * Concrete, non-generic button that closes the generic base over itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupButton : PopupBaseButton<PopupButton> {
}
