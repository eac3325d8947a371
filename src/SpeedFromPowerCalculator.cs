using UnityEngine;
using System;

public class SpeedFromPowerCalculator : MonoBehaviour
{
    [Header("Rider & Bike")]
    public float riderMassKg = 75f;
    public float bikeMassKg = 10f;

    [Header("Physics")]
    [Tooltip("Coefficient de roulement (~0.003-0.006 route)")]
    public float crr = 0.004f;
    [Tooltip("Surface frontale * coefficient (m²), typiquement 0.25–0.40")]
    public float cda = 0.32f;
    [Tooltip("Densité de l'air (kg/m³)")]
    public float airDensity = 1.225f;
    [Tooltip("Rendement transmission (0-1)")]
    public float drivetrainEfficiency = 0.97f;

    [Header("Solver & Lissage")]
    [Tooltip("Vitesse max pour la recherche (km/h)")]
    public float maxSpeedKmh = 80f;
    [Tooltip("Facteur EMA 0..1 (1=très lisse)")]
    [Range(0f, 0.99f)] public float smoothing = 0.85f;
    [Tooltip("Variation minimale de puissance pour recalcul (W)")]
    public float powerDeltaThreshold = 1f;

    private BluetoothDataManager data;
    private float lastPower = -1f;
    private float smoothedSpeedKmh = 0f;
    private const float g = 9.80665f;

    void OnEnable()
    {
        // Instance is read only here, so there is no subscription if the manager appears after
        // this component is enabled.
        data = BluetoothDataManager.Instance;
        if (data != null)
        {
            data.OnDataUpdated += HandleDataUpdated;
        }
    }

    void OnDisable()
    {
        if (data != null)
        {
            data.OnDataUpdated -= HandleDataUpdated;
        }
    }

    void HandleDataUpdated()
    {
        if (data == null) return;

        // Si un capteur de vitesse/cadence fournit déjà la vitesse, ne pas recalculer
        if (data.hasCadenceService()) return;

        float p = Mathf.Max(0f, data.instantPower);
        // lastPower starts at -1, so a first reading of 0 W still passes the 1 W threshold.
        // A smaller change counts as the last power, so the smoothing still steps toward its speed.
        if (Mathf.Abs(p - lastPower) < powerDeltaThreshold) p = lastPower;

        lastPower = p;

        float grade = 0f;
        if (string.Equals(data.currentHTMode, "GRADE", StringComparison.OrdinalIgnoreCase))
        {
            grade = data.targetGrade; // % (signé dans manager)
        }

        float estKmh = EstimateSpeedFromPower(p, grade);

        // Lissage EMA
        smoothedSpeedKmh = Mathf.Lerp(estKmh, smoothedSpeedKmh, smoothing);

        // Pousser vers BluetoothDataManager (convertit en m/s)
        data.UpdateInstantSpeed(smoothedSpeedKmh);
    }

    // Retourne la vitesse (km/h) solution de P_wheel = P_roll + P_grav + P_aero
    float EstimateSpeedFromPower(float powerWatts, float gradePercent)
    {
        if (powerWatts <= 0.01f) return 0f;

        float m = Mathf.Max(1f, riderMassKg + bikeMassKg);
        // A 10 % grade gives atan(0.1) ≈ 5.7°.
        float theta = Mathf.Atan(gradePercent / 100f); // pente en radians

        // Puissance disponible aux roues après transmission
        float pWheel = powerWatts * Mathf.Clamp01(drivetrainEfficiency);

        // Recherche de la vitesse r (m/s) via bissection
        float lo = 0f;
        // The upper bound is at least 10 m/s; the default 80 km/h is 22.2 m/s, and any solution
        // above it returns the bound.
        float hi = Mathf.Max(10f, maxSpeedKmh / 3.6f); // m/s

        for (int i = 0; i < 24; i++) // 24 itérations ~ précision ok
        {
            float mid = 0.5f * (lo + hi);

            // Puissances (force * vitesse)
            float rr = crr * m * g * Mathf.Cos(theta) * mid;
            float fg = m * g * Mathf.Sin(theta) * mid;
            float ae = 0.5f * airDensity * cda * mid * mid * mid;

            float required = rr + fg + ae;

            // Example on the flat, 200 W at 85 kg: 3.33·v + 0.196·v³ reaches 194 W at about 9.4
            // m/s, or 34 km/h.
            if (required > pWheel) hi = mid; else lo = mid;
        }

        float speedMs = 0.5f * (lo + hi);
        return Mathf.Max(0f, speedMs * 3.6f);
    }
}
