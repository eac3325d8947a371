using UnityEngine;

public class BikeInputSimulator : MonoBehaviour
{
    public float maxSpeed = 30f;          // vitesse max en m/s
    public float acceleration = 10f;       // m/s²
    public float deceleration = 5f;
    public float currentSpeed = 0f;

    void Update()
    {
        // Accélération si la touche Espace est pressée
        if (Input.GetKey(KeyCode.Space))
        {
            // From rest, holding Space reaches 30 m/s after 3 s; releasing brings it back to zero
            // in 6 s at 5 m/s².
            currentSpeed += acceleration * Time.deltaTime;
            currentSpeed = Mathf.Min(currentSpeed, maxSpeed);
        }
        else
        {
            // Décélération automatique si on relâche
            currentSpeed -= deceleration * Time.deltaTime;
            currentSpeed = Mathf.Max(currentSpeed, 0f);
        }
    }

    public float GetCurrentSpeed()
    {
        return currentSpeed;
    }
}
