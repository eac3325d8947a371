using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [Header("Required Connections")]
    public Transform target; // Référence à BicycleMesh_Root
    public SessionManager sessionManager; // Référence à GameManager
    public SummitSessionManager summitSessionManager; // Référence à GameManager
    
    [Header("Camera Settings")]
    public float smoothSpeed = 1f;
    public Vector3 offset = new Vector3(0f, 4f, -4f);
    public float lookAtYOffset = 1.5f;
    public float maxOffsetZ = -8f; // Distance maximale sur l'axe des Z
    public float minOffsetZ = -4f; // Distance minimale sur l'axe des Z
    public float maxSpeedForMaxOffsetKmh = 40f; // Vitesse à laquelle le recul est maximal

    [Header("Rotation Settings")]
    public float rotationSmoothSpeed = 2f;
    public bool followPlayerRotation = true;
    
    [Header("Debug")]
    public bool showDebugInfo = false;

    private DataComputationManager dataComputationManager;

    /// <summary>
    /// Runs in LateUpdate so the bike has already moved this frame. Only X and Y of offset are
    /// used; Z comes from speed.
    /// </summary>
    void LateUpdate()
    {       
        // Recherche défensive de l'objet de données pour mettre à jour la vitesse
        dataComputationManager = FindObjectOfType<DataComputationManager>();
        
        // 1. Récupère la vitesse actuelle en km/h
        float currentSpeedKmh = dataComputationManager != null ? dataComputationManager.CurrentSpeedKmh : 0f;

        // 2. Calcule la position Z désirée en fonction de la vitesse
        // Si vous avez défini maxSpeedForMaxOffsetKmh, la vitesse est lissée de minOffsetZ à maxOffsetZ.
        float zOffsetFactor = maxSpeedForMaxOffsetKmh > 0 ? Mathf.Clamp01(currentSpeedKmh / maxSpeedForMaxOffsetKmh) : 0;
        // Example: 20 km/h with a 40 km/h ceiling gives a factor of 0.5, so Z = -6, halfway
        // between -4 and -8.
        float desiredZ = Mathf.Lerp(minOffsetZ, maxOffsetZ, zOffsetFactor);
        
        // 3. Crée le nouvel offset en utilisant la position Z désirée
        Vector3 finalOffsetVector = new Vector3(offset.x, offset.y, desiredZ);

        Vector3 desiredOffset;
        
        if (followPlayerRotation && target != null)
        {
            // Summit Mode: Offset relative par rapport à la rotation du joueur
            Vector3 forwardDirection = target.forward;
            Vector3 rightDirection = target.right;
            
            // Appliquer finalOffsetVector qui contient maintenant le Z désiré
            desiredOffset = forwardDirection * finalOffsetVector.z + 
                           rightDirection * finalOffsetVector.x + 
                           Vector3.up * finalOffsetVector.y;
        }
        else
        {
            // Mode standard: Offset dans l'espace mondial
            desiredOffset = finalOffsetVector;
        }
        
        Vector3 desiredPosition = target.position + desiredOffset;
        // The Lerp factor depends on frame time: at smoothSpeed 1 and 60 fps the camera closes
        // about 1/60 of the gap per frame, and a factor of 1 or more snaps it.
        transform.position = Vector3.Lerp(transform.position, desiredPosition, smoothSpeed * Time.deltaTime);

        // Diriger la caméra vers une position juste devant le point cible
        if (followPlayerRotation && target != null)
        {
            // Summit Mode: Regarder droit devant le joueur dans sa direction de déplacement
            Vector3 targetRotationPoint = target.position + target.forward * 2f + Vector3.up * lookAtYOffset;
            Quaternion targetRotation = Quaternion.LookRotation(targetRotationPoint - transform.position);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationSmoothSpeed * Time.deltaTime);
            
            if (showDebugInfo && Time.frameCount % 60 == 0) // Debug toutes les 60 frames
            {
                // Affiche uniquement les données de rotation critiques
                Debug.Log($"[CameraFollow] Summit Mode - Player Forward: {target.forward}, Camera Position: {transform.position}, Camera Rotation: {transform.rotation.eulerAngles}");
            }
        }
        else
        {
            // Mode standard: Regarder vers le target
            Vector3 dynamicLookAtPoint = target.position + Vector3.up * lookAtYOffset;
            transform.LookAt(dynamicLookAtPoint);
            
            if (showDebugInfo && Time.frameCount % 60 == 0)
            {
                Debug.Log($"[CameraFollow] Standard Mode - Camera Position: {transform.position}, LookAt Point: {dynamicLookAtPoint}");
            }
        }
    }
}
