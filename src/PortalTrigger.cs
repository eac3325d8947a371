/*
 * Turns a portal object into a trigger that reports the bound player's entry to
 * SummitSessionManager.OnPortalEntered, tagged as either the Start or the Finish portal.
 * Initialize supplies the manager, the portal type and the player, then makes sure the object has
 * a trigger collider and a kinematic Rigidbody so that trigger events can fire. Until Initialize
 * has run, OnTriggerEnter only logs a warning and returns, so nothing is reported.
 */
using UnityEngine;

public class PortalTrigger : MonoBehaviour
{
    public enum PortalType { Start, Finish }

    /// <summary>
    /// Used as the whole box when no Renderer is found; otherwise only its z sets the minimum depth
    /// of the box.
    /// </summary>
    [SerializeField]
    private Vector3 defaultTriggerSize = new Vector3(6f, 6f, 2f);

    private SummitSessionManager summitSessionManager;
    private PortalType portalType;
    private GameObject targetPlayer;

    /// <summary>
    /// Call this once after the portal is placed; a null player makes every entry count as a
    /// non-player.
    /// </summary>
    public void Initialize(SummitSessionManager manager, PortalType type, GameObject player)
    {
        summitSessionManager = manager;
        portalType = type;
        targetPlayer = player;
        EnsureTriggerCollider();
        EnsureKinematicRigidbody();
        Debug.Log($"PortalTrigger - Initialize: portal='{gameObject.name}', type={portalType}, player={(targetPlayer != null ? targetPlayer.name : "null")}");
    }

    private void EnsureTriggerCollider()
    {
        var col = GetComponent<Collider>();
        if (col == null)
        {
            // Prefer a BoxCollider sized from renderer bounds if available, otherwise default size
            var renderer = GetComponentInChildren<Renderer>();
            if (renderer != null)
            {
                var box = gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                var bounds = renderer.bounds;
                var worldCenter = bounds.center;
                var worldSize = bounds.size;
                box.center = transform.InverseTransformPoint(worldCenter);
                // The world-space bounds are converted to local space, where rotation or negative
                // scale can make components negative, hence Abs. For example, a renderer depth of
                // 0.3 becomes max(1, 0.3) = 1, then max(1, 2) = 2 with the default size.
                var localSize = transform.InverseTransformVector(worldSize);
                localSize = new Vector3(Mathf.Abs(localSize.x), Mathf.Abs(localSize.y), Mathf.Max(1f, Mathf.Abs(localSize.z)));
                // Ensure portal extends forward in Z so player reliably crosses
                localSize.z = Mathf.Max(localSize.z, defaultTriggerSize.z);
                box.size = localSize;
                Debug.Log($"PortalTrigger - EnsureTriggerCollider: BoxCollider ajouté (depuis Renderer). center={box.center}, size={box.size}, isTrigger={box.isTrigger}");
            }
            else
            {
                var box = gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.center = Vector3.zero;
                box.size = defaultTriggerSize;
                Debug.Log($"PortalTrigger - EnsureTriggerCollider: BoxCollider par défaut ajouté. center={box.center}, size={box.size}, isTrigger={box.isTrigger}");
            }
        }
        else
        {
            // If collider exists, ensure it's a trigger
            col.isTrigger = true;
            Debug.Log($"PortalTrigger - EnsureTriggerCollider: Collider existant configuré en trigger. type={col.GetType().Name}, isTrigger={col.isTrigger}");
        }
    }

    /// <summary>
    /// A kinematic body without gravity lets the portal receive trigger events while staying where
    /// it was placed. On an existing body, interpolation and collision mode are left as they are.
    /// </summary>
    private void EnsureKinematicRigidbody()
    {
        var rb = GetComponent<Rigidbody>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody>();
            rb.useGravity = false;
            rb.isKinematic = true;
            rb.interpolation = RigidbodyInterpolation.None;
            rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
            Debug.Log("PortalTrigger - EnsureKinematicRigidbody: Rigidbody ajouté (isKinematic=true, useGravity=false).");
        }
        else
        {
            bool changed = false;
            if (!rb.isKinematic) { rb.isKinematic = true; changed = true; }
            if (rb.useGravity) { rb.useGravity = false; changed = true; }
            if (changed)
            {
                Debug.Log("PortalTrigger - EnsureKinematicRigidbody: Rigidbody existant configuré (isKinematic=true, useGravity=false).");
            }
        }
    }

    /// <summary>
    /// A collider counts as the player if its Rigidbody belongs to the player, if it sits on the
    /// player object itself, or if it sits on any descendant of the player.
    /// </summary>
    private bool IsTargetPlayer(Collider other)
    {
        if (targetPlayer == null) return false;
        if (other == null) return false;
        if (other.attachedRigidbody != null && other.attachedRigidbody.gameObject == targetPlayer)
        {
            return true;
        }
        if (other.gameObject == targetPlayer)
        {
            return true;
        }
        // Also allow children colliders (e.g., child bike parts)
        return other.transform.IsChildOf(targetPlayer.transform);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (summitSessionManager == null)
        {
            Debug.LogWarning($"PortalTrigger - OnTriggerEnter: summitSessionManager null. other='{other?.name}'");
            return;
        }
        bool isPlayer = IsTargetPlayer(other);
        Debug.Log($"PortalTrigger - OnTriggerEnter: portal='{gameObject.name}', type={portalType}, other='{other?.name}', tag='{other?.tag}', isPlayer={isPlayer}");
        // Every qualifying entry is reported, so a player who enters the trigger twice produces
        // two OnPortalEntered calls.
        if (!isPlayer) return;
        summitSessionManager.OnPortalEntered(portalType);
    }
}
