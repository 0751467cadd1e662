/*
 * Static event hub for shape selection, text, font and panel notifications: code subscribes to the
 * static events, and each public static method raises its matching event with the given arguments.
 * Because the events are static, handlers stay registered whatever happens to any instance of this
 * component, so each subscriber has to remove its own handler.
 */
using System;
using UnityEngine;

public class EventDelegatemanager : MonoBehaviour
{
    public delegate void FontChangeHandeler(string fontName);

    public delegate void MultiSelectionHandelder(bool isSelected);

    public delegate void PanelScrollHandeler(GameObject g, bool isSlideIn);

    public delegate void PopInAndOutTextPanelHandeler();

    public delegate void ShapeSelectAndDeselectHander();

    public delegate void TextChangeHandeler(string MeshUniqueID);

    public static event MultiSelectionHandelder onMultiSelection;

    public static event ShapeSelectAndDeselectHander onSelectAndDeselect;

    public static event FontChangeHandeler onFontChange;

    public static event PopInAndOutTextPanelHandeler onPopInAndOutTextPanel;

    public static event TextChangeHandeler onTextChange;

    public static event PanelScrollHandeler onPanelScroller;

    public static void toggleMultiSelection(bool flag)
    {
        // The null check skips raising when no handler is attached, since invoking a null delegate
        // would throw; the other raisers follow the same pattern.
        if (onMultiSelection != null)
        {
            onMultiSelection(flag);
        }
    }

    public static void ShapeSelectAndDeselect()
    {
        if (onSelectAndDeselect != null)
        {
            onSelectAndDeselect();
        }
    }

    public static void FontChange(String fontName)
    {
        if (onFontChange != null)
        {
            onFontChange(fontName);
        }
    }

    public static void PopInAndOutTextPanel()
    {
        if (onPopInAndOutTextPanel != null)
        {
            onPopInAndOutTextPanel();
        }
    }

    public static void TextChange(String MeshUniqueID)
    {
        if (onTextChange != null)
        {
            onTextChange(MeshUniqueID);
        }
    }

    public static void PanelScroller(GameObject g, bool isSlideIN)
    {
        if (onPanelScroller != null)
        {
            onPanelScroller(g, isSlideIN);
        }
    }
}
