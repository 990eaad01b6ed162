// Stand-in for the local-notification plugin (a device): prints what would be scheduled.
using System;
using UnityEngine;

public static class LocalNotification
{
    public static void SendNotification(int id, long delay, string title, string message, Color32 bgColor, bool sound, bool vibrate, bool lights)
    {
        Console.WriteLine("Notification " + id + " scheduled in " + delay + ": " + title + " - " + message);
    }
}
