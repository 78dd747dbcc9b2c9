/*
 * Schedules a reminder local notification while the app is paused and clears it on resume, using
 * Unity's NotificationServices. Start registers the singleton and fills the message pool. Each
 * pause picks a random message, replaces any pending notification and sets the new one to fire one
 * day later, but only when notifications are enabled in OptionsManager, which must already have an
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class NotificationManager : MonoBehaviour
{
    private List<string> mMessages = new List<string>();

    public static NotificationManager Instance { get; set; }

    // Use this for initialization
    public void Start()
    {
        Instance = this;

        mMessages.Add("Your kitten is asleep and dreams of playing with you again");
        mMessages.Add("Wake your kitten up and play with them again?");
        mMessages.Add("Dont forget to wake the cat and play wth them some more!");
        mMessages.Add("Kittens get bored easily if there's no'one to play with!");
	}

    public void OnApplicationPause(bool _pause)
    {
        if (_pause == true)
            MakeNotification();
        else
            CancelNotification();
    }

    public void MakeNotification()
    {
        if (OptionsManager.Instance.mNotificationsOn == false)
            return;

        if(mMessages.Count == 0)
            return;

        // Keeps at most one reminder pending.
        if (NotificationServices.localNotificationCount > 0)
            CancelNotification();

        int msgId = Random.Range(0, mMessages.Count);
        string message = mMessages[msgId];

        NotificationServices.ScheduleLocalNotification(new LocalNotification()
            {
                fireDate = System.DateTime.Now.AddDays(1),
                alertBody = message
            }
        );
    }

    public void CancelNotification()
    {
        NotificationServices.CancelAllLocalNotifications();
    }
}
