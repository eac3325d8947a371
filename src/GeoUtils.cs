using UnityEngine;

/// <summary>
/// Flat-earth approximations around a reference point; error grows with distance from it.
/// </summary>
public static class GeoUtils
{
    private const float EARTH_RADIUS = 6371000f; // Rayon de la Terre en mètres

    /// <summary>
    /// Convertit des coordonnées GPS en position dans l'espace Unity (mètres)
    /// </summary>
    public static Vector3 LatLonToUnity(GpxPoint point, GpxPoint origin)
    {
        // Écarts en radians
        float dLat = Mathf.Deg2Rad * (float)(point.latitude - origin.latitude);
        float dLon = Mathf.Deg2Rad * (float)(point.longitude - origin.longitude);
        // Longitude is scaled at the origin latitude for every point so all positions share one
        // consistent grid.
        float originLatRad = Mathf.Deg2Rad * (float)origin.latitude;

        // Distance en mètres sur la grille Est-Ouest (longitude)
        float lonMeters = EARTH_RADIUS * dLon * Mathf.Cos(originLatRad);

        // Distance en mètres sur la grille Nord-Sud (latitude)
        float latMeters = EARTH_RADIUS * dLat;

        // Différence d'altitude (élévation)
        float elevationDelta = (float)(point.elevation - origin.elevation);

        // Unity X is east and Z is north, and Y is elevation relative to the origin.
        return new Vector3(
            lonMeters,      // X: Est-Ouest
            elevationDelta, // Y: Altitude relative
            latMeters       // Z: Nord-Sud
        );
    }
    /// <summary>
    /// Calcule la distance entre deux points GPS (en mètres)
    /// </summary>
    public static float CalculateDistance(GpxPoint point1, GpxPoint point2)
    {
        float dLat = Mathf.Deg2Rad * (float)(point2.latitude - point1.latitude);
        float dLon = Mathf.Deg2Rad * (float)(point2.longitude - point1.longitude);
        // Uses the first point's latitude for the longitude scale, unlike GpxLoader which uses the
        // mean.
        float latRad = Mathf.Deg2Rad * (float)point1.latitude;

        // Conversion en mètres sur chaque axe
        float lonMeters = EARTH_RADIUS * dLon * Mathf.Cos(latRad);
        float latMeters = EARTH_RADIUS * dLat;

        // Distance horizontale uniquement (sans altitude)
        return Mathf.Sqrt(lonMeters * lonMeters + latMeters * latMeters);
    }

    /// <summary>
    /// Calcule la direction du parcours entre deux points GPS (point2 - point1)
    /// </summary>
    public static Vector2 CalculateDirection(GpxPoint from, GpxPoint to)
    {
        float dLat = Mathf.Deg2Rad * (float)(to.latitude - from.latitude);
        float dLon = Mathf.Deg2Rad * (float)(to.longitude - from.longitude);
        float latRad = Mathf.Deg2Rad * (float)from.latitude;

        // Conversion en mètres sur chaque axe
        float lonMeters = EARTH_RADIUS * dLon * Mathf.Cos(latRad);
        float latMeters = EARTH_RADIUS * dLat;

        // Normaliser le vecteur
        float magnitude = Mathf.Sqrt(lonMeters * lonMeters + latMeters * latMeters);
        if (magnitude == 0)
        {
            return Vector2.zero;
        }

        // Retourner le vecteur unitaire de direction (x = est, y = nord)
        return new Vector2(lonMeters / magnitude, latMeters / magnitude);
    }

    /// <summary>
    /// Calcule la pente entre deux points GPS (en pourcentage)
    /// </summary>
    public static float CalculateSlope(GpxPoint point1, GpxPoint point2)
    {
        float elevationDifference = (float)(point2.elevation - point1.elevation);
        float horizontalDistance = CalculateDistance(point1, point2);

        // Coincident points give 0 percent instead of dividing by zero.
        if (Mathf.Approximately(horizontalDistance, 0))
        {
            return 0;
        }

        // Pente en pourcentage
        return (elevationDifference / horizontalDistance) * 100f;
    }

    /// <summary>
    /// Génère un nouveau point GPS situé à une certaine distance d'un point d'origine
    /// </summary>
    public static GpxPoint GeneratePointAtDistance(GpxPoint origin, Vector2 direction, float distance, double? elevation = null)
    {
        float originLatRad = Mathf.Deg2Rad * (float)origin.latitude;

        // Convertir la distance et la direction en variation de coordonnées
        float lonDistMeters = direction.x * distance;
        // Direction is expected to be a unit vector with x east and y north, as CalculateDirection
        // returns.
        float latRad = direction.y * distance / EARTH_RADIUS;
        float lonRad = lonDistMeters / (EARTH_RADIUS * Mathf.Cos(originLatRad));

        // Calculer la nouvelle position
        double newLatitude = origin.latitude + latRad * Mathf.Rad2Deg;
        double newLongitude = origin.longitude + lonRad * Mathf.Rad2Deg;

        // Utiliser l'élévation spécifiée, sinon conserver l'élévation d'origine
        double newElevation = elevation ?? origin.elevation;

        return new GpxPoint(newLatitude, newLongitude, newElevation);
    }
}
