/*
 * Keeps an ERG target power equal to resistance times FTP, rounded to whole watts, and pushes
 * every change to its OnTargetPowerChanged listeners and to the Bluetooth data singleton. Changing
 * FTP or resistance recomputes the target from scratch. The increase, lower and override methods
 * adjust it directly, so a later FTP or resistance change discards those manual adjustments.
 */
using System;
using UnityEngine;

/// <summary>
/// Gère les calculs de puissance cible pour le mode ERG
/// </summary>
public class ERGManager
{
    public event Action<int> OnTargetPowerChanged;
    public event Action<int> OnUserFTPChanged;

    /// <summary>
    /// Fraction of FTP used as the target, e.g. 0.5 for half.
    /// </summary>
    private float resistance;
    private int targetPower;
    private int userFTP;

    public ERGManager(float resistance, int userFTP)
    {
        this.resistance = resistance;
        this.userFTP = userFTP;

        // Mathf.RoundToInt sends .5 to the even number: resistance 0.5 with FTP 201 gives 100.5,
        // stored as 100.
        this.targetPower = Mathf.RoundToInt(resistance * userFTP);
    }

    public int GetFTP() 
    {
        return userFTP;
    }

    public void IncreaseFTP(int addedPower = 5)
    {
        // No lower or upper bound is applied, and the FTP event fires before the target is
        // recomputed and sent.
        userFTP += addedPower;
        OnUserFTPChanged?.Invoke(userFTP);
        UpdateTargetPower();
    }

    public void LowerFTP(int subtractedPower = 5)
    {
        userFTP -= subtractedPower;
        OnUserFTPChanged?.Invoke(userFTP);
        UpdateTargetPower();
    }

    public float GetResistance()
    {
        return resistance;
    }

    public void UpdateResistance(float resistance)
    {
        this.resistance = resistance;
        UpdateTargetPower();
    }

    public int GetTargetPower() 
    {
        return targetPower;
    }

    // Forces the target power and informs the screen
    public void OverrideTargetPower(int targetPower)
    {
        this.targetPower = targetPower;
        SendTargetPowerToHT();
    }

    private void UpdateTargetPower()
    {
        targetPower = Mathf.RoundToInt(resistance * userFTP);
        SendTargetPowerToHT();
    }

    public void IncreaseTargetPower(int addedPower = 5) 
    {
        targetPower += addedPower;
        SendTargetPowerToHT();
    }

    public void LowerTargetPower(int subtractedPower = 5) 
    {
        targetPower -= subtractedPower;
        SendTargetPowerToHT();
    }

    private void SendTargetPowerToHT()
    {
        // Listeners are notified even without a Bluetooth manager; in that case only a warning is
        // logged and the local value stays changed.
        OnTargetPowerChanged?.Invoke(targetPower);
        if (BluetoothDataManager.Instance != null)
        {
            BluetoothDataManager.Instance.UpdateTargetPower(targetPower);
        }
        else
        {
            Debug.LogWarning("ERGManager - SendTargetPowerToHT : Pas de connexion Bluetooth active.");
        }
    }
}
