/*
 * Holds one integer grade and pushes each change both to OnGradeChanged subscribers and to
 * BluetoothDataManager.Instance when one exists. Every new instance replaces the static Instance.
 */
using System;
using UnityEngine;

public class GradeManager
{
    public static GradeManager Instance { get; private set; }

    private int grade;

    public event Action<int> OnGradeChanged;   

    public GradeManager(int grade)
    {
        this.grade = grade;
        Instance = this;
        // Nobody can have subscribed to OnGradeChanged yet, so this first push reaches only the
        // Bluetooth manager, and only if it already exists.
        TurnBLEDataManagerToGradeMode();
    }

    public int GetGrade()
    {
        return grade;
    }

    public void SetGrade(int grade)
    {
        Debug.Log($"GMa - SetGrade: {grade}");
        // Setting the current value again sends nothing, whereas IncreaseGrade and LowerGrade send
        // even when the step is zero.
        if (grade != this.grade)
        {
            this.grade = grade;
            SendGradeToHT();
        }
    }
    public void IncreaseGrade(int addedGrade = 5)
    {
        grade += addedGrade;
        SendGradeToHT();
    }

    public void LowerGrade(int subtractedGrade = 5)
    {
        grade -= subtractedGrade;
        SendGradeToHT();
    }

    private void TurnBLEDataManagerToGradeMode()
    {
        if (BluetoothDataManager.Instance != null)
        {
            SendGradeToHT();
        }
    }

    private void SendGradeToHT()
    {
        Debug.LogWarning($"GMa - SendGradeToHT : {grade}");
        OnGradeChanged?.Invoke(grade);
        if (BluetoothDataManager.Instance != null)
        {
            BluetoothDataManager.Instance.UpdateGrade(grade);
        }
        else
        {
            Debug.LogWarning("GMa - SendGradeToHT : Pas de connexion Bluetooth active.");
        }
    }

}
