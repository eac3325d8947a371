using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

/// <summary>
/// Lays road sections end to end along Z from lastSpawnZ, keeps them ahead of the player and
/// destroys those left behind.
/// </summary>
public class RoadGenerator : MonoBehaviour
{
    public GameObject roadPrefab; // Le prefab de la route
    public float roadLength = 1000f; // Longueur d'une route
    public int initialRoads = 1; // Nombre de routes au démarrage
    public float deleteDistance = -1000f; // Distance avant destruction

    public float spawnDistance = 250f; // Distance avant de générer une nouvelle route
    [SerializeField] Transform playerTransform;
    private List<GameObject> activeRoads = new List<GameObject>(); // Liste des routes actives

    private float lastSpawnZ = 0f; // Position de la prochaine route

    private Material currentRoadMaterial; // Matériau de la route à appliquer

    void Awake(){
        if (roadPrefab != null)
        {
            Renderer prefabRenderer = roadPrefab.GetComponentInChildren<Renderer>();
            if (prefabRenderer != null)
            {
                // Renderer bounds are in world units, so the measured length replaces the
                // inspector value before Start spawns anything.
                roadLength = prefabRenderer.bounds.size.z;
                Debug.Log($"RGe - awake : longueur du roadPrefab = {roadLength}");
            }

            
        }
    }
    void Start()
    {   
        Debug.Log($"RGe - Start: roadPrefab is null? {roadPrefab == null}");
        MeshRenderer prefabRenderer = roadPrefab != null ? roadPrefab.GetComponentInChildren<MeshRenderer>() : null;
        Debug.Log($"RGe - Start: prefabRenderer is null? {prefabRenderer == null}");
        if (prefabRenderer != null)
        {
            currentRoadMaterial = prefabRenderer.sharedMaterial;
            Debug.Log($"RGe - Start: currentRoadMaterial set to {currentRoadMaterial?.name}");
            
            // Vérification de sécurité
            if (currentRoadMaterial == null)
            {
                Debug.LogError("🚫 RGe - Start: currentRoadMaterial est toujours null après initialisation !");
            }
        }
        else
        {
            Debug.LogWarning("⚠️ Aucun MeshRenderer trouvé sur le prefab de route (ou ses enfants). Le matériau ne sera pas appliqué.");
        }
        
        // Recherche du joueur si playerTransform n'a pas été assigné dans l'inspecteur
        // On cherche un objet avec le tag "Player" dans la scène actuelle.
        if (playerTransform == null)
        {
            GameObject playerGo = GameObject.FindGameObjectWithTag("Player");
            if (playerGo != null)
            {
                playerTransform = playerGo.transform;
                Debug.Log($"RGe - Start : Player position Z = {playerTransform.position.z}");
            }
            else
            {
                // Si aucun joueur n'est trouvé au démarrage, on ne gère pas encore les routes.
                // On attend que le joueur soit disponible (par exemple après la création de la scène Rider).
                Debug.LogWarning("RGe - ⚠️ Aucun objet avec le tag 'Player' trouvé. Le spawn/despawn de route est en pause tant que le joueur est introuvable.");
            }
        }

        for (int i = 0; i < initialRoads; i++)
        {   
            SpawnRoad();  
        }
    }

    void Update()
    {   
        // Vérification d'accord -> si playerTransform est null
        // on essaye de le récupérer dynamiquement à chaque frame.
        // Cela permet au RoadGenerator de fonctionner même si le joueur est créé
        // plus tard (par exemple uniquement dans la scène Rider).

        if (playerTransform == null)
        {
            GameObject playerGo = GameObject.FindGameObjectWithTag("Player");
            if (playerGo != null)
            {
                playerTransform = playerGo.transform;
                Debug.Log($"RGe - Update : Player trouvé avec playerGo, position Z = {playerTransform.position.z}");
            }
            else
            {
                // Si le joueur n'est toujours pas disponible, on sort de Update
                // et on attend la prochaine frame où le Player sera peut-être instancié.
                return;
            }
        }
        else
        {
            Debug.Log($"RGe - Update : Player trouvé, position Z = {playerTransform.position.z}");
        }

        Debug.Log($"RGe - Update : player Z + spawndistance = {playerTransform.position.z + spawnDistance} & lastSpawnZ = {lastSpawnZ}");
        // Ajout de nouvelles routes si le joueur s'approche trop près
        while (playerTransform.position.z + spawnDistance > lastSpawnZ - 500f)
        {
            Debug.Log("RGe - Update => SpawnRoad");
            SpawnRoad();
        }

        // Suppression des anciennes routes qui dépassent l’arrière du joueur
        for (int i = activeRoads.Count - 1; i >= 0; i--)
        {
            // A section is removed once its far end is more than 10 units behind the player,
            // assuming its origin sits at its rear edge.
            if (activeRoads[i].transform.position.z + roadLength < playerTransform.position.z - 10f)
            {   
                Destroy(activeRoads[i]);
                activeRoads.RemoveAt(i);
            }
        }
    }

    void SpawnRoad()
    {
        Vector3 pos = new Vector3(0, 0, lastSpawnZ);
        GameObject road = Instantiate(roadPrefab, pos, Quaternion.identity);

        // Désactiver le script RoadGenerator sur la route instanciée
        RoadGenerator roadGen = road.GetComponent<RoadGenerator>();
        if (roadGen != null)
        {
            roadGen.enabled = false;
        }
        // Parented with worldPositionStays true, so a moved generator does not shift the section
        // off its Z.
        road.transform.SetParent(this.transform, true);

        // Application du matériau à la route instanciée
        MeshRenderer renderer = road.GetComponentInChildren<MeshRenderer>();
        if (renderer != null && currentRoadMaterial != null)
        {
            // Assigning .material gives each section its own instance, so a later colour change on
            // the shared material does not reach sections already spawned.
            renderer.material = currentRoadMaterial;
        }

        // Mettre à jour le texte du panneau avec la distance en km
        Transform borneKm = road.transform.Find("BorneParent/km");
        if (borneKm != null)
        {
            TMPro.TextMeshPro textComponent = borneKm.GetComponent<TMPro.TextMeshPro>();
            if (textComponent != null)
            {
                // distance = position Z en mètres → conversion km
                float distanceKm = pos.z / 1000f;
                // Rounded to the nearest whole km: a section at Z = 2500 shows "KM 3" when
                // round-half-to-even is not applied, "KM 2" when it is.
                textComponent.text = $"KM {distanceKm:0}"; // Arrondi à l'entier
            }
        }
        // ---------- MESURE CORRECTE DU PROCHAIN DECALAGE ----------
        float actualLength = roadLength;
        Renderer rend = road.GetComponentInChildren<Renderer>();
        if (rend != null)
        {
            // Measures the spawned instance so the next section starts exactly where this one
            // ends, even when the prefab's bounds were wrong in Awake.
            float lenFromRenderers = rend.bounds.size.z;
            if (lenFromRenderers > 0.01f)
            {
                actualLength = lenFromRenderers;
                // Mettre à jour roadLength au cas où prefab n'avait pas la taille correcte
                if (Mathf.Abs(roadLength - lenFromRenderers) > 0.01f)
                {
                    roadLength = lenFromRenderers;
                }
            }
        }
        // -----------------------------------------------------------

        activeRoads.Add(road);
        // Advanced only after the measurement so the next spawn uses this section's real length.
        lastSpawnZ += actualLength;
    }

    public void UpdateRoadMaterial(Material newMaterial)
    {
        currentRoadMaterial = newMaterial;

        // Appliquer immédiatement le nouveau matériau à toutes les routes actives
        foreach (GameObject roadObj in activeRoads)
        {
            if (roadObj != null)
            {
                MeshRenderer rend = roadObj.GetComponentInChildren<MeshRenderer>();
                if (rend != null)
                {
                    // Replaces the material on every live section; sections spawned later get it
                    // through currentRoadMaterial.
                    rend.material = newMaterial;
                }
            }
        }
    }

    public void UpdateRoadColor(Color color)
    {
        if (currentRoadMaterial == null)
        {
            Debug.LogWarning("🚫 currentRoadMaterial est null dans RoadGenerator ! Tentative de réinitialisation...");
            MeshRenderer prefabRenderer = roadPrefab != null ? roadPrefab.GetComponentInChildren<MeshRenderer>() : null;
            if (prefabRenderer != null)
            {
                currentRoadMaterial = prefabRenderer.sharedMaterial;
                Debug.Log($"RGe - UpdateRoadColor: currentRoadMaterial réinitialisé à {currentRoadMaterial?.name}");
            }
            else
            {
                Debug.LogError("🚫 Impossible de réinitialiser currentRoadMaterial - roadPrefab ou MeshRenderer manquant");
                return;
            }
        }
        
        // This changes the shared asset and sections spawned after this call; existing per-section
        // instances keep their old colour.
        currentRoadMaterial.color = color;
    }

}
