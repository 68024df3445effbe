using System.Collections.Generic;
using GameCommon;
using UnityEngine;

// The game's ConnectivityChecker: one instance for the whole run, made on first use; it logs each result of its checks.
public class SCConnectivityChecker : ConnectivityChecker
{
    private static SCConnectivityChecker _instance;

    public static SCConnectivityChecker instance
    {
        get
        {
            if (_instance == null)
            {
                var holder = new GameObject("SCConnectivityChecker");
                DontDestroyOnLoad(holder);
                _instance = holder.AddComponent<SCConnectivityChecker>();
                _instance.OnDataEvent.AddListener(LogResults);
            }
            return _instance;
        }
    }

    private static void LogResults(Dictionary<string, object> results)
    {
        foreach (var result in results)
        {
            SCAPI.LogBoth(result.Key, System.Convert.ToInt32(result.Value));
        }
    }
}
