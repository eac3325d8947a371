using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs after default-order scripts, so the speed and spline data read in Update are already
/// refreshed for this frame.
/// </summary>
[DefaultExecutionOrder(100)]
public class BikePlayerControllerSummit : MonoBehaviour
{
    // Settings
    [Header("Movement Settings")]
    public float lateralSpeed = 5f;                  // How fast the player moves side-to-side
    /// <summary>
    /// Lateral offset is clamped to plus or minus this value every frame, even before the route is
    /// ready.
    /// </summary>
    public float maxLateralPosition = 2f;            // Maximum distance the player can move from the center. Must adapt this to route width
    /// <summary>
    /// One full wheel turn per this many metres travelled; zero or negative disables wheel
    /// rotation.
    /// </summary>
    public float wheelCircumference = 2f;            // Wheel circumference in meters (used to calculate wheel rotation speed)

    [Header("Visual Settings")]
    public List<Transform> wheels = new List<Transform>(); // List of all wheel transforms that should rotate
    public Animator animator;                        // Animator component for character animations
    public float animSpeedMultiplier = 1f;           // Multiplier to adjust animation speed based on movement speed

    [Header("Height Settings")]
    [Range(0.1f, 5f)]
    public float playerHeightOffset = 2.5f;          // Adjust this to set the player's height relative to the route

    [Range(-2f, 2f)]
    public float modelPivotOffset = -1.0f;           // Adjust this if the model's pivot point is not at the base

    [Range(-10f, 10f)]
    public float splineHeightAdjustment = 2.25f;     // Additional height adjustment to properly position on spline

    // Movement variables
    private DataComputationManager dataComputationManager; // Data manager that provides the player's current speed
    private RoadSplineGenerator roadSplineGenerator;       // Spline generator that creates the route
    /// <summary>
    /// Sideways offset in metres from the spline centre line, positive along the right vector.
    /// </summary>
    private float currentX;
    private bool isRouteReady = false;
    /// <summary>
    /// Distance is measured along straight segments between spline points, not along a curved
    /// spline.
    /// </summary>
    private float splineDistance; // How far along the spline the player is (in meters)

    void Start()
    {
        // Get references to other game components
        dataComputationManager = FindObjectOfType<DataComputationManager>();
        roadSplineGenerator = FindObjectOfType<RoadSplineGenerator>();
        currentX = 0f;
        splineDistance = 0f;
        isRouteReady = false;
    }

    // Method to be called by RoadSplineGenerator when route is ready
    public void OnRouteReady()
    {
        // Get reference to the spline generator
        roadSplineGenerator = FindObjectOfType<RoadSplineGenerator>();

        if (roadSplineGenerator == null)
        {
            Debug.LogError("BikePlayerControllerSummit - OnRouteReady: RoadSplineGenerator est null");
            return;
        }

        // Vérifier si la spline a des points
        int splineCount = roadSplineGenerator.GetSplinePointCount();
        Debug.Log($"BikePlayerControllerSummit - OnRouteReady: {splineCount} points de spline disponibles");

        // At least two points are needed to compute the start heading from point 0 to point 1.
        if (splineCount > 1)
        {
            isRouteReady = true;
            // Also resets distance and offset, so a second route-ready call restarts the ride.
            PositionPlayerAtStartOfRoute();
        }
        else
        {
            Debug.LogError("BikePlayerControllerSummit - OnRouteReady: Pas assez de points de spline");
        }
    }

    // Positions the player at the start of the spline with correct height
    private void PositionPlayerAtStartOfRoute()
    {
        // Get first point on the spline and use the same positioning method as during gameplay
        Vector3 firstPoint = roadSplineGenerator.GetSplinePoint(0);

        // Calculate direction to the next point to set correct rotation
        Vector3 direction = (roadSplineGenerator.GetSplinePoint(1) - firstPoint).normalized;

        // Position with height offset - add additional offsets that match what we use in UpdateSplinePosition
        Vector3 startPosition = firstPoint + Vector3.up * (playerHeightOffset + modelPivotOffset + splineHeightAdjustment);
        // Same vertical offset sum as UpdateSplinePosition, so the player does not jump on the
        // first moving frame.
        transform.position = startPosition;

        // Set rotation to face the direction of the route
        if (direction != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(direction);
        }

        // Reset position on spline
        splineDistance = 0f;
        currentX = 0f;
        Debug.Log($"BikePlayerControllerSummit - Joueur positionné au début de la route: {startPosition}");
    }

    /// <summary>
    /// Retourne l'index actuel sur la spline (basé sur la position réelle du joueur)
    /// </summary>
    public int GetCurrentSplineIndex()
    {
        if (roadSplineGenerator == null)
        {
            return 0;
        }

        int splineCount = roadSplineGenerator.GetSplinePointCount();
        if (splineCount <= 1)
        {
            return 0;
        }

        // Calculer la distance parcourue sur la spline
        float totalDistance = 0f;
        // Linear walk over all segments each call, so cost grows with the number of spline points.
        for (int i = 0; i < splineCount - 1; i++)
        {
            Vector3 p0 = roadSplineGenerator.GetSplinePoint(i);
            Vector3 p1 = roadSplineGenerator.GetSplinePoint(i + 1);
            float segmentLength = Vector3.Distance(p0, p1);
            
            // A distance exactly on a segment boundary belongs to the earlier segment.
            if (splineDistance <= totalDistance + segmentLength)
            {
                return i;
            }
            totalDistance += segmentLength;
        }
        
        // Past the summed length the last segment index is returned, never the final point index.
        return splineCount - 2; // Retourner l'avant-dernier index
    }

    void Update()
    {
        // Attempt to find references if they are missing
        if (dataComputationManager == null)
        {
            dataComputationManager = FindObjectOfType<DataComputationManager>();
        }

        if (roadSplineGenerator == null)
        {
            roadSplineGenerator = FindObjectOfType<RoadSplineGenerator>();
        }

        // Check if route is ready and position player
        if (!isRouteReady && roadSplineGenerator != null && roadSplineGenerator.GetSplinePointCount() > 1)
        {
            isRouteReady = true;
            PositionPlayerAtStartOfRoute();
        }

        // Lateral Input (A/D, Left/Right arrows)
        float horizontalInput = Input.GetAxis("Horizontal");
        // Steering is applied before the readiness check, so input while loading is kept and takes
        // effect on the first moving frame.
        currentX = Mathf.Clamp(currentX + horizontalInput * lateralSpeed * Time.deltaTime, -maxLateralPosition, maxLateralPosition);

        // If route isn't ready, don't process movement
        if (!isRouteReady || roadSplineGenerator == null || dataComputationManager == null)
        {
            return;
        }

        // Get forward speed from data computation manager
        float forwardSpeed = dataComputationManager.CurrentSpeedMS;

        // Small noise threshold to avoid floor values without speed from sensor
        const float MIN_SPEED_MS = 0.0278f;
        // Speeds below about 0.1 km/h (0.0278 m/s) are treated as stopped so sensor noise does not
        // creep the rider forward or spin the wheels.
        if (forwardSpeed < MIN_SPEED_MS)
        {
            forwardSpeed = 0f;
        }

        // Update position along the spline
        UpdateSplinePosition(forwardSpeed);

        // Update wheel rotations
        UpdateVisuals(forwardSpeed);
    }

    void UpdateSplinePosition(float forwardSpeed)
    {
        // Only advance along the spline if moving forward
        if (forwardSpeed > 0f)
        {
            // Distance only ever increases; the rider cannot ride backwards along the route.
            splineDistance += forwardSpeed * Time.deltaTime;

            // Keep player on route (prevent going beyond end)
            float totalSplineLength = roadSplineGenerator.GetTotalSplineLength();
            // Clamp uses the generator's own length, which may differ from the sum of segment
            // distances walked in GetPositionOnSpline.
            splineDistance = Mathf.Clamp(splineDistance, 0, totalSplineLength);
        }

        // Get position on the spline at current distance
        Vector3 splinePoint = GetPositionOnSpline();

        // Get the sideways direction on the spline
        Vector3 rightDirection = GetRightDirectionOnSpline();

        // Apply lateral offset
        Vector3 targetPosition = splinePoint + rightDirection * currentX;

        // Use road surface height directly (Y component) and add both height offset and pivot compensation
        targetPosition.y = splinePoint.y + playerHeightOffset + modelPivotOffset + splineHeightAdjustment;

        // Apply position
        transform.position = targetPosition;

        // Apply rotation, facing the forward direction on the spline
        Vector3 forwardDirection = GetForwardDirectionOnSpline();
        if (forwardDirection != Vector3.zero)
        {
            transform.rotation = Quaternion.LookRotation(forwardDirection);
        }
    }

    void UpdateVisuals(float forwardSpeed)
    {
        float deltaTime = Time.deltaTime;
        // For example at 10 m/s and 0.02 s per frame, 0.2 m travelled on a 2 m wheel gives 36
        // degrees of rotation.
        float forwardDistanceTraveled = Mathf.Max(0f, forwardSpeed) * deltaTime;

        // Wheel rotation
        float wheelRotationDegrees = wheelCircumference > 0f
            ? (forwardDistanceTraveled / wheelCircumference) * 360f
            : 0f;

        foreach (Transform wheel in wheels)
        {
            if (wheel != null)
            {
                // Wheels spin around their local Z axis; models must be set up with that as the
                // axle.
                wheel.Rotate(Vector3.forward, wheelRotationDegrees);
            }
        }

        // Animator speed
        if (animator != null)
        {
            // Animation stops entirely (speed 0) when the rider is stopped.
            animator.speed = Mathf.Max(0f, forwardSpeed) * animSpeedMultiplier;
        }
    }


    Vector3 GetPositionOnSpline()
    {
        if (roadSplineGenerator == null)
        {
            return transform.position;
        }

        int splineCount = roadSplineGenerator.GetSplinePointCount();
        if (splineCount == 0)
        {
            return transform.position;
        }

        // If we only have one point, return it
        if (splineCount == 1)
        {
            return roadSplineGenerator.GetSplinePoint(0);
        }

        // If spline distance is 0 or negative, return the first point
        if (splineDistance <= 0)
        {
            return roadSplineGenerator.GetSplinePoint(0);
        }

        // Calculate the approximate position by iterating through the spline segments
        float accumulatedDistance = 0f;

        for (int i = 0; i < splineCount - 1; i++)
        {
            Vector3 p0 = roadSplineGenerator.GetSplinePoint(i);
            Vector3 p1 = roadSplineGenerator.GetSplinePoint(i + 1);
            float segmentLength = Vector3.Distance(p0, p1);

            // If our target distance falls within this segment
            if (splineDistance <= accumulatedDistance + segmentLength)
            {
                // Calculate how far along this segment we are (0 to 1)
                float segmentT = (splineDistance - accumulatedDistance) / segmentLength;

                // Linearly interpolate between the two points
                return Vector3.Lerp(p0, p1, segmentT);
            }

            accumulatedDistance += segmentLength;
        }

        // If we've reached here, we're at the end of the spline
        return roadSplineGenerator.GetSplinePoint(splineCount - 1);
    }

    Vector3 GetForwardDirectionOnSpline()
    {
        if (roadSplineGenerator == null)
        {
            return Vector3.forward;
        }

        int splineCount = roadSplineGenerator.GetSplinePointCount();
        if (splineCount <= 1)
        {
            return Vector3.forward;
        }

        // Calculate the direction by finding which segment we're on
        // and getting the forward vector (direction from one point to the next)
        float accumulatedDistance = 0f;

        for (int i = 0; i < splineCount - 1; i++)
        {
            Vector3 p0 = roadSplineGenerator.GetSplinePoint(i);
            Vector3 p1 = roadSplineGenerator.GetSplinePoint(i + 1);
            float segmentLength = Vector3.Distance(p0, p1);

            // If our target distance falls within this segment
            if (splineDistance <= accumulatedDistance + segmentLength)
            {
                // Direction is from p0 to p1
                Vector3 direction = (p1 - p0).normalized;
                // Falls back to world forward when two spline points coincide, so LookRotation
                // never gets a zero vector.
                return direction != Vector3.zero ? direction : Vector3.forward;
            }

            accumulatedDistance += segmentLength;
        }

        // If we've reached the end of the spline, use direction from 2nd-to-last point to last point
        Vector3 lastP0 = roadSplineGenerator.GetSplinePoint(splineCount - 2);
        Vector3 lastP1 = roadSplineGenerator.GetSplinePoint(splineCount - 1);
        Vector3 lastDirection = (lastP1 - lastP0).normalized;
        return lastDirection != Vector3.zero ? lastDirection : Vector3.forward;
    }

    Vector3 GetRightDirectionOnSpline()
    {
        // Calculate perpendicular direction to the forward direction (up × forward points right)
        return Vector3.Cross(Vector3.up, GetForwardDirectionOnSpline()).normalized;
    }

    // Method to reset player position if needed
    public void ResetPlayerPosition()
    {
        // Requires only one point, but PositionPlayerAtStartOfRoute reads point 1 as well.
        if (roadSplineGenerator != null && roadSplineGenerator.GetSplinePointCount() > 0)
        {
            splineDistance = 0f;
            currentX = 0f;
            PositionPlayerAtStartOfRoute();
        }
    }
}
