using UnityEngine;

/// <summary>
/// Gère la physique du cycliste indoor.
/// Unité primaire de vitesse : mètres par seconde (m/s).
/// </summary>
public class CyclingPhysics
{
    // --- Modèle ---
    private float cyclistWeight;
    /// <summary>
    /// Kept as rider plus bike weight; it is computed once in the constructor, so changing either
    /// weight later does not update it.
    /// </summary>
    private float totalWeight;
    private float bikeWeight = 10.0f;

    // --- Constantes ---
    private const float g = 9.81f;
    private const float Cr = 0.005f;
    private const float rho = 1.225f;
    private const float CdA = 0.3f;
    private const float MIN_SPEED_KMH = 4f;
    /// <summary>
    /// 4 km/h is about 1.11 m/s. With zero power, any speed at or below this is reported as a stop.
    /// </summary>
    private const float MIN_SPEED_MS = MIN_SPEED_KMH / 3.6f;

    // --- Propriétés de vitesse ---
    /// <summary>Vitesse actuelle en m/s (unité primaire)</summary>
    public float currentSpeed;

    /// <summary>Vitesse instantanée calculée en km/h (pour debug/affichage)</summary>
    public float instantComputedSpeedKMH;

    // --- Singleton ---
    public static CyclingPhysics Instance { get; private set; }

    // --- Constructeur ---
    public CyclingPhysics(float cyclistWeight, float bikeWeight = 10.0f)
    {
        this.cyclistWeight = cyclistWeight;
        this.bikeWeight = bikeWeight;
        this.totalWeight = this.cyclistWeight + bikeWeight;
        // Each new instance replaces the static Instance, so the most recently constructed physics
        // object wins.
        Instance = this;
    }

    // =========================================================
    //  MÉTHODES PUBLIQUES
    // =========================================================

    /// <summary>
    /// Usage 1 — Inertie continue (dans Update, appelé chaque frame).
    /// </summary>
    public float UpdateSpeedWithInertia(float currentSpeed, float power, float deltaTime, float grade = 0f, float wind = 0f)
    {
        float v = currentSpeed;
        // Wind is given in km/h and added to the rider's speed, so a positive value acts as a
        // headwind. For example, 10 km/h adds about 2.78 m/s to the air speed.
        float windSpeedMS = wind / 3.6f;

        float Fr = totalWeight * g * Cr;
        float Fd = 0.5f * rho * CdA * Mathf.Pow(v + windSpeedMS, 2);

        // Grade is divided by 1000, so 50 means 5 %. atan(0.05) is about 0.05 rad, which gives
        // about 39.2 N of climbing force for 80 kg.
        float rad = Mathf.Atan(grade / 1000f);
        float Fg = totalWeight * g * Mathf.Sin(rad);

        // Force is power divided by speed. The 0.1 m/s floor avoids dividing by zero at
        // standstill, and it caps the starting push at 10 N per watt.
        float netForce = power / Mathf.Max(v, 0.1f) - (Fr + Fd + Fg);
        float acceleration = netForce / totalWeight;
        float newSpeed = v + acceleration * deltaTime;

        this.currentSpeed = newSpeed;
        this.instantComputedSpeedKMH = this.currentSpeed * 3.6f;

        return speedCompliance(newSpeed, power);
    }

    /// <summary>
    /// Usage 2 — Calcul direct (bisection).
    /// </summary>
    public float ComputeSpeed(float power, float grade = 0f, float wind = 0f)
    {
        float vLow = 0f;
        // The search stops at 25 m/s (90 km/h), so no power can give a higher result. It runs
        // about 12 halvings to reach 0.01 m/s.
        float vHigh = 25f;
        float epsilon = 0.01f;
        float vResult = 0f;

        while (vHigh - vLow > epsilon)
        {
            vResult = (vLow + vHigh) / 2f;

            // These are power terms (force × speed) compared against watts. 0.18375 equals 0.5 ×
            // rho × CdA; wind in km/h adds to the air speed as in UpdateSpeedWithInertia.
            float Fr = totalWeight * g * Cr * vResult;
            float Fd = 0.18375f * Mathf.Pow(vResult + wind / 3.6f, 2) * vResult;
            float rad = Mathf.Atan(grade / 1000f);
            float Fg = totalWeight * g * Mathf.Sin(rad) * vResult;

            if ((Fr + Fd + Fg) > power)
                vHigh = vResult;
            else
                vLow = vResult;
        }

        this.currentSpeed = vResult;
        this.instantComputedSpeedKMH = this.currentSpeed * 3.6f;
        return speedCompliance(vResult, power);
    }

    // =========================================================
    //  MÉTHODES PRIVÉES
    // =========================================================

    /// <summary>
    /// Applique les règles de conformité sur la vitesse.
    /// </summary>
    private float speedCompliance(float newSpeed, float power = 0)
    {
        float correctedSpeed = Mathf.Max(newSpeed, 0.0f);

        // While pedalling, speed is returned clamped at 0, so too little power on a steep climb
        // stops the rider instead of rolling back.
        if (power > 0f)
        {
            Debug.Log($"SSi - Vitesse instantanée: {correctedSpeed * 3.6f:F1} km/h, power: {power}W ");
            return correctedSpeed;
        }

        if (correctedSpeed > MIN_SPEED_MS)
        {
            Debug.Log($"SSi - Vitesse instantanée: {correctedSpeed * 3.6f:F1} km/h, power: {power}W");
            return correctedSpeed;
        }
        else if (correctedSpeed >= 0f)
        {
            Debug.Log($"SSi - Vitesse faible: {correctedSpeed * 3.6f:F1} km/h, power: {power}W");
            // Without power, speeds from 0 up to the 4 km/h threshold snap to 0 so the rider
            // coasts to a stop.
            return 0f;
        }
        else
        {
            Debug.Log($"SSi - Arrêt (vitesse négative corrigée: {newSpeed:F6} m/s), power: {power}W");
            return 0f;
        }
    }
}
