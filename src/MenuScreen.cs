/*
 * Base class for in-game menu screens: Initialize records the owning IngameMenu, Activate shows
 * the object with an open sound, and Deactivate fires onClose, hides the object and plays a close
 * sound.
 */
using UnityEngine;

public class MenuScreen : GameInputReceiver
{
    public delegate void Callback();
    public Callback onClose;
    protected IngameMenu _context;
    protected bool _initialized;

    public void CloseMenu()
    {
        // Opening a null menu through the context is how a screen closes itself.
        _context.OpenMenu(null);
    }

    public bool IsInitialized()
    {
        return _initialized;
    }

    public virtual void Initialize( IngameMenu context ) 
    {
        _context = context;
        _initialized = true;
    }

    public virtual void Activate(  )
    {
        gameObject.SetActive(true);
        Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().GetDungeon().hud.openMenuSound, "menu" );
    }

    public virtual bool Deactivate(  )
    {
        if(onClose != null)
        {
            onClose();
        }
        gameObject.SetActive(false);
        Globals.GetInstance().PlayGlobalSound( Globals.GetInstance().GetDungeon().hud.closeMenuSound, "menu" );

        // Subclasses return false instead to refuse closing, and then skip this base call.
        return true;
    }

    public virtual void Think(  )
    {
    }

}
