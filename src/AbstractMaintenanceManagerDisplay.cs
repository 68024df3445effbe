/*
 * Abstract MonoBehaviour contract for a trial display: show results, symbols and countdown values,
 * clear it, and drive a wipe by progress.
 */
using UnityEngine;

public abstract class AbstractMaintenanceManagerDisplay : MonoBehaviour {

    public abstract void ShowResult(MaintenanceManagerTrial.Result result);
    public abstract void ShowSymbol(MaintenanceManagerTrial.Symbol symbol);
    public abstract void ShowCountdown(int value);

    public abstract void Clear();

    public abstract void UpdateWipe(float progress);
}
