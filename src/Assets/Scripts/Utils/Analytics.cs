/*
 * Sends Firebase Analytics events and screen names only when the device reports network
 * reachability and Firebase dependencies check as available. Otherwise each call returns quietly
 * and the data is dropped. Every logging method repeats the same two-part check on each call, so
 * no readiness state is cached. Push setup only attaches handlers to the Firebase Messaging token
 * and message events, and no call order between it and the logging methods is required.
 */
using Firebase;
using Firebase.Analytics;
using Firebase.Messaging;
using Firebase.RemoteConfig;

using UnityEngine;

public static class Analytics
{
    public static void InitializePush()
    {
        // Each call adds another subscription, so calling this twice makes both handlers run twice
        // per event; nothing here unsubscribes.
        FirebaseMessaging.TokenReceived += FirebaseMessaging_TokenReceived;
        FirebaseMessaging.MessageReceived += FirebaseMessaging_MessageReceived;
    }

    private static void FirebaseMessaging_MessageReceived(object sender, MessageReceivedEventArgs e)
    {
    }

    private static void FirebaseMessaging_TokenReceived(object sender, TokenReceivedEventArgs e)
    {
    }

    /**
     *  LOG EVENT
     */

    public static void LogEvent(string name, string param, int value)
    {
        // Reachability is checked first, so CheckDependencies is skipped when offline. If either
        // check fails, the event is dropped rather than queued; for example, an event logged in
        // airplane mode is lost.
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param, value);
    }

    /// <summary>
    /// The single-parameter overloads differ only in value type, so Firebase receives the int,
    /// long, float, double or string as given, each behind the same guard.
    /// </summary>
    public static void LogEvent(string name, string param, long value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param, value);
    }

    public static void LogEvent(string name, string param, float value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param, value);
    }

    public static void LogEvent(string name, string param, double value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param, value);
    }

    public static void LogEvent(string name, string param, string value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param, value);
    }

    /// <summary>
    /// The Parameter[] overloads send all parameters in the array as one event, under the same
    /// guard as the single-parameter ones.
    /// </summary>
    public static void LogEvent(string name, Parameter[] param, string value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param);
    }

    public static void LogEvent(string name, Parameter[] param, int value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param);
    }

    public static void LogEvent(string name, Parameter[] param, float value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param);
    }

    public static void LogEvent(string name, Parameter[] param, long value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param);
    }    
    
    public static void LogEvent(string name, Parameter[] param, double value)
    {
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.LogEvent(name, param);
    }

    // Firebase 이벤트랩
    public static void SetCurrentScreen(string name)
    {
        // Only the screen name is supplied and the screen class argument is null. The same guard
        // applies, so screen views while offline are not recorded.
        if (Application.internetReachability == NetworkReachability.NotReachable || FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            return;
        else
            FirebaseAnalytics.SetCurrentScreen(name, null);
    }
}
