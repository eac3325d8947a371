/*
 * Builds seven training power zones, each a band of watts defined as a fraction of the rider's
 * FTP, and maps a power value or an FTP fraction to its zone number or colour. The constructor
 * creates each Zone with a localized title and a semi-transparent colour. UpdateZones later
 * recomputes only the watt values for a new FTP. Lookups walk zonesList from the top zone down, so
 * that array must hold the current zone values.
 */
using UnityEngine;

public class UserZones
{
    public Zone z1;
    public Zone z2;
    public Zone z3;
    public Zone z4;
    public Zone z5;
    public Zone z6;
    public Zone z7;
    public Zone[] zonesList;

    /// <summary>
    /// Each target sits inside its band, and each limit is shared by two neighbouring zones. With
    /// ftp = 200: zone 1 is 0–110 W (target 100), zone 2 is 110–150 (130), zone 3 is 150–180 (166),
    /// zone 4 is 180–210 (194), zone 5 is 210–240 (226), zone 6 is 240–300 (270) and zone 7 is
    /// 300–2000 (400).
    /// </summary>
    private float z1target = 0.5f;
    private float z1z2limit = 0.55f;
    private float z2target = 0.65f;
    private float z2z3limit = 0.75f;
    private float z3target = 0.83f;
    private float z3z4limit = 0.9f;
    private float z4target = 0.97f;
    private float z4z5limit = 1.05f;
    private float z5target = 1.13f;
    private float z5z6limit = 1.2f;
    private float z6target = 1.35f;
    private float z6z7limit = 1.5f;
    private float z7target = 2f;
    private float z7limit = 10f; // Valeur élevée mais arbitraire pour la zone 7

    public UserZones(int ftp)
    {
        // Zone 1 - Récupération / Active Recovery
        z1 = new Zone(
            title: LocalizationManager.Instance.GetLocalizedValue("recovery"),
            lowPowerLimit: 0,
            highPowerLimit: Mathf.RoundToInt(z1z2limit * ftp),
            powerTarget: Mathf.RoundToInt(z1target * ftp),
            backColor: new Color32(168, 230, 163, 155));   // Vert très clair pastel saturé

        // Zone 2 - Endurance
        z2 = new Zone(
            title: LocalizationManager.Instance.GetLocalizedValue("endurance"),
            lowPowerLimit: Mathf.RoundToInt(z1z2limit * ftp),
            highPowerLimit: Mathf.RoundToInt(z2z3limit * ftp),
            powerTarget: Mathf.RoundToInt(z2target * ftp),
            backColor: new Color32(76, 175, 80, 155));     // Vert saturé moyen

        // Zone 3 - Tempo
        z3 = new Zone(
            title: LocalizationManager.Instance.GetLocalizedValue("tempo"),
            lowPowerLimit: Mathf.RoundToInt(z2z3limit * ftp),
            highPowerLimit: Mathf.RoundToInt(z3z4limit * ftp),
            powerTarget: Mathf.RoundToInt(z3target * ftp),
            backColor: new Color32(255, 235, 59, 155));    // Jaune vif saturé

        // Zone 4 - Seuil Lactate
        z4 = new Zone(
            title: LocalizationManager.Instance.GetLocalizedValue("lactate_threshold"),
            lowPowerLimit: Mathf.RoundToInt(z3z4limit * ftp),
            highPowerLimit: Mathf.RoundToInt(z4z5limit * ftp),
            powerTarget: Mathf.RoundToInt(z4target * ftp),
            backColor: new Color32(255, 167, 38, 155));    // Orange vif saturé

        // Zone 5 - VO2 Max
        z5 = new Zone(
            title: LocalizationManager.Instance.GetLocalizedValue("vo2_max"),
            lowPowerLimit: Mathf.RoundToInt(z4z5limit * ftp),
            highPowerLimit: Mathf.RoundToInt(z5z6limit * ftp),
            powerTarget: Mathf.RoundToInt(z5target * ftp),
            backColor: new Color32(251, 140, 0, 155));     // Orange foncé saturé

        // Zone 6 - Capacité Anaérobie / Anaerobic Capacity
        z6 = new Zone(
            title: LocalizationManager.Instance.GetLocalizedValue("anaerobic_capacity"),
            lowPowerLimit: Mathf.RoundToInt(z5z6limit * ftp),
            highPowerLimit: Mathf.RoundToInt(z6z7limit * ftp),
            powerTarget: Mathf.RoundToInt(z6target * ftp),
            backColor: new Color32(244, 67, 54, 155));     // Rouge vif saturé

        // Zone 7 - Puissance Neuromusculaire
        z7 = new Zone(
            title: LocalizationManager.Instance.GetLocalizedValue("neuromuscular_power"),
            lowPowerLimit: Mathf.RoundToInt(z6z7limit * ftp),
            highPowerLimit: Mathf.RoundToInt(z7limit * ftp),
            powerTarget: Mathf.RoundToInt(z7target * ftp),
            backColor: new Color32(183, 28, 28, 155));     // Rouge foncé saturé

        zonesList = new Zone[] { z1, z2, z3, z4, z5, z6, z7 };
    }

    public void UpdateZones(int ftp)
    {
        // Zone 1
        z1.lowPowerLimit = 0;
        z1.highPowerLimit = Mathf.RoundToInt(z1z2limit * ftp);
        z1.powerTarget = Mathf.RoundToInt(z1target * ftp);

        // Zone 2 
        z2.lowPowerLimit = Mathf.RoundToInt(z1z2limit * ftp);
        z2.highPowerLimit = Mathf.RoundToInt(z2z3limit * ftp);
        z2.powerTarget = Mathf.RoundToInt(z2target * ftp);

        // Zone 3
        z3.lowPowerLimit = Mathf.RoundToInt(z2z3limit * ftp);
        z3.highPowerLimit = Mathf.RoundToInt(z3z4limit * ftp);
        z3.powerTarget = Mathf.RoundToInt(z3target * ftp);

        // Zone 4
        z4.lowPowerLimit = Mathf.RoundToInt(z3z4limit * ftp);
        z4.highPowerLimit = Mathf.RoundToInt(z4z5limit * ftp);
        z4.powerTarget = Mathf.RoundToInt(z4target * ftp);

        // Zone 5
        z5.lowPowerLimit = Mathf.RoundToInt(z4z5limit * ftp);
        z5.highPowerLimit = Mathf.RoundToInt(z5z6limit * ftp);
        z5.powerTarget = Mathf.RoundToInt(z5target * ftp);

        // Zone 6
        z6.lowPowerLimit = Mathf.RoundToInt(z5z6limit * ftp);
        z6.highPowerLimit = Mathf.RoundToInt(z6z7limit * ftp);
        z6.powerTarget = Mathf.RoundToInt(z6target * ftp);

        // Zone 7
        z7.lowPowerLimit = Mathf.RoundToInt(z6z7limit * ftp);
        z7.highPowerLimit = Mathf.RoundToInt(z7limit * ftp);
        z7.powerTarget = Mathf.RoundToInt(z7target * ftp);

        // Zone is a struct, so zonesList holds copies. After the fields z1 to z7 are changed, the
        // array must be rebuilt, or the lookups would keep using the old watt limits. Titles and
        // colours stay as the constructor set them.
        zonesList = new Zone[] { z1, z2, z3, z4, z5, z6, z7 };
    }

    /// <summary>
    /// Returns the zone number 1–7, not an array index. Only lower limits are tested, so the first
    /// zone from the top whose lowPowerLimit is at or below the power wins. With ftp = 200, 110 W
    /// is zone 2, and anything from 300 W up is zone 7, even past zone 7's upper limit.
    /// </summary>
    public int GetZone(int targetPower)
    {
        // Look up from highest to lowest zone
        int zoneIndex = zonesList.Length - 1;
        while (zoneIndex >= 0 && targetPower < zonesList[zoneIndex].lowPowerLimit)
        {
            zoneIndex--;
        }

        // Zone 1 starts at 0 W, so the scan runs out only for negative power, which is reported as
        // zone 1.
        if (zoneIndex < 0)
        {
            Debug.LogWarning($"GetZone - Power {targetPower} trop faible, utilisation de la zone 1");
            return 1;
        }

        if (zoneIndex >= zonesList.Length)
        {
            Debug.LogWarning($"GetZone - Power {targetPower} trop élevée, utilisation de la zone 7");
            return 7;
        }

        return zoneIndex + 1; // Return zone number (1-7)
    }

    public Color GetBackColor(int targetPower)
    {
        // Look up from highest to lowest zone
        int zoneIndex = zonesList.Length - 1;
        // Uses the same top-down scan as GetZone. Here, though, a negative power finds no zone and
        // falls through to white instead of zone 1's colour.
        while (zoneIndex >= 0 && targetPower < zonesList[zoneIndex].lowPowerLimit)
        {
            zoneIndex--;
        }

        if (zoneIndex >= 0 && zoneIndex < zonesList.Length)
        {
            return zonesList[zoneIndex].backColor;
        }

        return Color.white; // Default color if no zone matches
    }

    public Color GetRoadColor(int targetPower)
    {
        // Look up from highest to lowest zone
        int zoneIndex = zonesList.Length - 1;
        while (zoneIndex >= 0 && targetPower < zonesList[zoneIndex].lowPowerLimit)
        {
            zoneIndex--;
        }

        if (zoneIndex >= 0 && zoneIndex < zonesList.Length)
        {
            Color colorWithFullAlpha = zonesList[zoneIndex].backColor;
            // The stored colours have alpha 155 of 255, about 0.61. The road uses the same hue
            // fully opaque.
            colorWithFullAlpha.a = 1f;
            return colorWithFullAlpha;
        }

        return Color.white; // Default color if no zone matches
    }

    /// <summary>
    /// Takes a fraction of FTP, not a percentage out of 100. For example, 0.8 is below the 0.9
    /// limit and gives the zone 3 colour. A value exactly on a limit, such as 0.75, goes to the
    /// higher zone, and negative values get the zone 1 colour.
    /// </summary>
    public Color GetColorFromPercentage(float percentage)
    {
        if (percentage < 0)
        {
            return zonesList[0].backColor;
        }

        if (percentage < z1z2limit)
        {
            return zonesList[0].backColor;
        }
        else if (percentage < z2z3limit)
        {
            return zonesList[1].backColor;
        }
        else if (percentage < z3z4limit)
        {
            return zonesList[2].backColor;
        }
        else if (percentage < z4z5limit)
        {
            return zonesList[3].backColor;
        }
        else if (percentage < z5z6limit)
        {
            return zonesList[4].backColor;
        }
        else if (percentage < z6z7limit)
        {
            return zonesList[5].backColor;
        }
        else
        {
            return zonesList[6].backColor;
        }
    }
}

/// <summary>
/// Zone is a value type: assigning a Zone, or reading one from zonesList, copies all five fields,
/// so edits to a copy do not reach UserZones. backColor is stored as a Color, converted from the
/// Color32 values that UserZones passes in.
/// </summary>
public struct Zone
{
    public string title;
    public int lowPowerLimit;
    public int highPowerLimit;
    public int powerTarget;
    public Color backColor;

    public Zone(string title, int lowPowerLimit, int highPowerLimit, int powerTarget, Color backColor)
    {
        this.title = title;
        this.lowPowerLimit = lowPowerLimit;
        this.highPowerLimit = highPowerLimit;
        this.powerTarget = powerTarget;
        this.backColor = backColor;
    }
}
