using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Speed comes from DataComputationManager first, then raw power from BluetoothDataManager, then
/// the keyboard simulator.
/// </summary>
public class BikePlayerController : MonoBehaviour
{
    public float lateralSpeed = 5f;
    public float maxLateralPosition = 2f; // Position relative maximale à gauche/droite
    public float baseForwardSpeed = 0f; // Vitesse de base ajoutée à la vitesse issue de la puissance
    public float powerSpeedMultiplier = 0.2f; // Facteur pour convertir watts en vitesse
    
    private BikeInputSimulator inputSimulator; // Utilisé comme fallback si pas de Bluetooth
    private CharacterController controller;
    private float currentX = 0f; // Position X relative actuelle de la caméra
    private SessionManager sessionManager;
    
    public List<Transform> wheels;
    public float wheelCircumference = 2f;//calibrage
    public Animator animator;
    public float animSpeedMultiplier = 1f;
    private DataComputationManager dataComputationManager;


    void Start()
    {
        dataComputationManager = FindObjectOfType<DataComputationManager>();
        controller = GetComponent<CharacterController>();
        inputSimulator = GetComponent<BikeInputSimulator>();
        sessionManager = FindObjectOfType<SessionManager>();
        
        // Définir la position relative initiale
        currentX = transform.position.x;
    }

    void Update()
    {
        // Mouvement latéral
        float horizontalInput = Input.GetAxis("Horizontal");
        currentX += horizontalInput * lateralSpeed * Time.deltaTime;
        // currentX starts from world X and is applied against world X, so the limit is centred on
        // X = 0, not on the starting lane.
        currentX = Mathf.Clamp(currentX, -maxLateralPosition, maxLateralPosition);

        // Vitesse calculée depuis la puissance Bluetooth OU input simulé
        
        // Recherche du composant DataComputationManager (bonne pratique, même si déjà fait dans Start)
        if (dataComputationManager == null)
        {
            // Retried every frame while missing, so a manager created after Start is still picked
            // up.
            dataComputationManager = FindObjectOfType<DataComputationManager>();
        }

        float currentSpeed;
        // Condition basée sur la disponibilité du DataComputationManager
        if (dataComputationManager != null)
        {
            currentSpeed = dataComputationManager.CurrentSpeedMS;
            
            // Logique de seuil de mouvement
            if (currentSpeed < 0.0278f) // Seuil ≈ 0.1 km/h en m/s
            {
                currentSpeed = 0f;
            }
            Debug.Log($"BPC - Vitesse: {currentSpeed:F2} m/s");
        }
        else if (BluetoothDataManager.Instance != null)
        {
            // Fallback direct vers Bluetooth
            float power = BluetoothDataManager.Instance.instantPower;
            // Example: 150 W × 0.2 = 30 m/s, capped at 20 m/s (72 km/h); with the defaults,
            // anything above 100 W hits the cap.
            currentSpeed = baseForwardSpeed + (power * powerSpeedMultiplier);
            currentSpeed = Mathf.Clamp(currentSpeed, 0f, 20f);
            Debug.Log($"Puissance: {power}W, Vitesse: {currentSpeed:F2} m/s");
        }
        else
        {
            // Fallback vers input simulé
            currentSpeed = inputSimulator.GetCurrentSpeed();
        }

        // Calcul du déplacement
        Vector3 pos = transform.position;
        // X is the whole gap to currentX, so the lane change lands in one Move; Y stays zero.
        Vector3 move = new Vector3(currentX - pos.x, 0f, currentSpeed * Time.deltaTime);
        
        controller.Move(move);
        // Degrees turned this frame: 10 m/s over 0.02 s is 0.2 m, and 0.2 / 2 m × 360 = 36°.
        float angle = currentSpeed * Time.deltaTime / wheelCircumference * 360;
        foreach(Transform whl in wheels)
        {
            whl.Rotate(Vector3.forward, angle); 
        }
        if(animator != null)
        {
            animator.speed = currentSpeed * animSpeedMultiplier;
        }
    }

}
