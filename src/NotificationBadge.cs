/*
 * Plain data holders: NotificationType maps a type name to an icon name and colour set in the
 * inspector, and InAppNotification carries the fields of one notification.
 */
using UnityEngine;
using DataModel;

[System.Serializable]
public class NotificationType
{
    public string typeName = string.Empty;
    public string iconName = string.Empty;
    public Color iconColor;
}

public class InAppNotification
{
    public int id;
    public string type;

    public string text;
    public string target_uid;
    public string url = string.Empty;
    public string location = string.Empty;
    public bool custom_icon = false;
    public string message = null;
    public int tokens = 0;
    public bool isLocalized = false;
    public string pictureName = null;
    public int ab_key;
}
