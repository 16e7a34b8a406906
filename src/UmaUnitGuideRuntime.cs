/*
 * Shows a hover tooltip for registered custom units. Register stores a cost, health and weapon
 * snapshot for each unit ID. Install adds Harmony postfixes to the pointer enter and exit handlers
 * of two button types, and these set or clear a shared owner/current pair. Draw uses Event.current
 * and GUI calls, so it must run inside an OnGUI pass. It paints the tooltip on each repaint while
 * that pair is set.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Landfall.TABS;
using UnityEngine;
using UnityEngine.EventSystems;

internal static class UmaUnitGuideRuntime
{
    /// <summary>
    /// HP is stored as health times healthMultiplier, so a base of 100 with multiplier 2 shows 200.
    /// </summary>
    sealed class Info { internal UmaRoster.Entry Entry; internal uint Cost; internal float HP; internal string Weapons; }
    static readonly Dictionary<DatabaseID,Info> infos=new Dictionary<DatabaseID,Info>();
    /// <summary>
    /// owner and current are always set or cleared together. fontTried keeps the OS font lookup to
    /// one attempt, even when that attempt fails.
    /// </summary>
    static MonoBehaviour owner; static Info current; static GUIStyle style; static Font chineseFont; static bool fontTried;

    /// <summary>
    /// Must run before hovering for the tooltip to appear. Registering the same ID again replaces
    /// the earlier info.
    /// </summary>
    internal static void Register(DatabaseID id,UmaRoster.Entry entry,UnitBlueprint unit)
    {
        var weapons=new List<string>();
        foreach(var w in new GameObject[]{unit.RightWeapon,unit.LeftWeapon})
        {
            if(w==null) continue;
            // Strips the " Weapons_VB" suffix and turns underscores into spaces. Identical left
            // and right weapons are listed once.
            var weaponName=w.name.Replace(" Weapons_VB","").Replace("_"," ");
            if(!weapons.Contains(weaponName)) weapons.Add(weaponName);
        }
        var info=new Info{Entry=entry,Cost=unit.GetUnitCost(false),HP=unit.health*unit.healthMultiplier,Weapons=string.Join(" / ",weapons.ToArray())};
        infos[id]=info;
        unit.UnitDescription=UmaDetailedGuide.Describe(entry,info.Cost,info.HP,info.Weapons);
    }

    /// <summary>
    /// Hooks are found by method name with Static|NonPublic binding, so renaming Enter, Exit,
    /// BrowserEnter or BrowserExit breaks this lookup.
    /// </summary>
    internal static void Install()
    {
        var h=new Harmony("zalmelor.tabs.umachibi.guide");
        var flags=System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.NonPublic;
        h.Patch(AccessTools.Method(typeof(SimpleButton),"OnPointerEnter",new[]{typeof(PointerEventData)}),
            postfix:new HarmonyMethod(typeof(UmaUnitGuideRuntime).GetMethod("Enter",flags)));
        h.Patch(AccessTools.Method(typeof(SimpleButton),"OnPointerExit",new[]{typeof(PointerEventData)}),
            postfix:new HarmonyMethod(typeof(UmaUnitGuideRuntime).GetMethod("Exit",flags)));
        h.Patch(AccessTools.Method(typeof(UnitButtonBase),"OnPointerEnter",new[]{typeof(PointerEventData)}),
            postfix:new HarmonyMethod(typeof(UmaUnitGuideRuntime).GetMethod("BrowserEnter",flags)));
        h.Patch(AccessTools.Method(typeof(UnitButtonBase),"OnPointerExit",new[]{typeof(PointerEventData)}),
            postfix:new HarmonyMethod(typeof(UmaUnitGuideRuntime).GetMethod("BrowserExit",flags)));
        Debug.Log("UMA_GUIDE_HOOK_READY");
    }

    static void Show(UnityEngine.MonoBehaviour button,DatabaseID id)
    {
        // Hovering an unregistered ID clears the state, which hides any earlier tooltip.
        Info info; if(infos.TryGetValue(id,out info)){owner=button;current=info;Debug.Log("UMA_GUIDE_HOVER "+info.Entry.Name);}
        else {owner=null;current=null;}
    }
    static void Enter(SimpleButton __instance) { var b=__instance as UnitButton; if(b!=null) Show(b,b.UnitID); }
    /// <summary>
    /// Clears the state only when the exited button is the current owner, so a late exit from
    /// another button keeps the newer hover.
    /// </summary>
    static void Exit(SimpleButton __instance) { if(owner==__instance){owner=null;current=null;} }
    static void BrowserEnter(UnitButtonBase __instance) { var u=__instance.GetUnit(); if(u!=null) Show(__instance,u.Entity.GUID); }
    static void BrowserExit(UnitButtonBase __instance) { if(owner==__instance){owner=null;current=null;} }

    internal static void Draw()
    {
        // If the owning button is destroyed or disabled, the tooltip is dropped.
        if(current==null || owner==null || !owner.isActiveAndEnabled){current=null;owner=null;return;}
        // Only Repaint events draw; layout and input passes return early.
        var ev=Event.current; if(ev==null || ev.type!=EventType.Repaint) return;
        var ownerButton=owner as UnitButton;
        if(ownerButton!=null && !infos.ContainsKey(ownerButton.UnitID)){current=null;owner=null;return;}
        if(!fontTried)
        {
            fontTried=true;
            try{chineseFont=Font.CreateDynamicFontFromOSFont(new string[]{"Microsoft YaHei","SimHei","Noto Sans CJK SC"},22);}catch(Exception e){Debug.LogWarning("UMA_GUIDE_FONT "+e.Message);}
        }
        if(style==null)
        {
            style=new GUIStyle(GUI.skin.label);
            style.fontSize=22;style.wordWrap=true;style.padding=new RectOffset(20,20,16,16);
            style.normal.textColor=Color.white;
        }
        style.font=chineseFont!=null?chineseFont:GUI.skin.font;
        var text=UmaDetailedGuide.Describe(current.Entry,current.Cost,current.HP,current.Weapons);
        // The width is 38% of the screen, at least 540 and at most the screen width minus 16. At
        // 1920 pixels this gives 729.6; at 800 pixels it gives 540.
        float width=Mathf.Min(Mathf.Max(540f,Screen.width*0.38f),Screen.width-16f);
        if(width<40f) return;
        // The font size is the screen height divided by 54, clamped to 20–30; a 1080-pixel screen
        // gives 20. The loop below shrinks it, down to no less than 14, until the text fits
        // vertically.
        style.fontSize=Mathf.Clamp(Mathf.RoundToInt(Screen.height/54f),20,30);
        float height=style.CalcHeight(new GUIContent(text),width)+8f;
        while(height>Screen.height-16 && style.fontSize>14) { style.fontSize-=1; height=style.CalcHeight(new GUIContent(text),width)+8f; }
        Vector2 m=ev.mousePosition;
        float x=Mathf.Clamp(m.x+18f,6f,Mathf.Max(6f,Screen.width-width-6f));
        // The box goes above the cursor, or below it when that would leave less than 6 pixels at
        // the top.
        float y=m.y-height-18f; if(y<6f) y=m.y+22f;
        y=Mathf.Clamp(y,6f,Mathf.Max(6f,Screen.height-height-6f));
        var rect=new Rect(x,y,width,height);
        // GUI.depth and GUI.color are saved and restored so that later GUI code keeps its own
        // settings.
        int oldDepth=GUI.depth; var oldColor=GUI.color;
        GUI.depth=-100;
        GUI.color=new Color(0.08f,0.10f,0.15f,0.96f);
        GUI.DrawTexture(rect,Texture2D.whiteTexture);
        GUI.color=Color.white;
        GUI.Label(rect,text,style);
        GUI.color=oldColor;
        GUI.depth=oldDepth;
    }
}
