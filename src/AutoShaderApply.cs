/*
 * Swaps the materials of renderers for copies of one target material, carrying over the source
 * texture, color and tiling. Objects whose layer is in the mask are swapped when they enter this
 * object's trigger collider and restored when they leave. Their shared material arrays from before
 * the swap are kept in originalMaterials and the created copies in modifiedMaterials, both keyed
 * by renderer. Start checks for a trigger collider before optionally swapping this object's own
 * child renderers, which are not recorded and so cannot be restored. Context menu commands restore
 * the recorded renderers or forget them.
 */
using UnityEngine;
using System.Collections.Generic;

public class AutoShaderApply : MonoBehaviour
{
    [Header("Material Settings")]
    [SerializeField] private Material targetMaterial;
    [SerializeField] private bool applyOnStart = true;
    [SerializeField] private bool includeInactive = false;
    
    [Header("Texture Transfer")]
    [SerializeField] private bool transferMainTexture = true;
    [SerializeField] private string[] texturePropertiesToTransfer = new string[] { "_MainTex", "mainTexture" };
    
    [Header("Trigger Collider Settings")]
    [SerializeField] private bool useTriggerCollider = true;
    /// <summary>
    /// -1 sets every bit, so by default objects on any layer pass the layer check in the trigger
    /// handlers.
    /// </summary>
    [SerializeField] private LayerMask targetLayers = -1;
    
    [Header("Debug")]
    [SerializeField] private bool showDebugInfo = true;
    
    /// <summary>
    /// Holds each renderer's shared materials from before its first trigger swap; an entry is only
    /// added when absent, so a later swap keeps the first recorded set.
    /// </summary>
    private Dictionary<Renderer, Material[]> originalMaterials = new Dictionary<Renderer, Material[]>();
    /// <summary>
    /// Holds the array last assigned to each recorded renderer; its materials are destroyed when
    /// that renderer is restored.
    /// </summary>
    private Dictionary<Renderer, Material[]> modifiedMaterials = new Dictionary<Renderer, Material[]>();
    
    void Start()
    {
        if (useTriggerCollider)
        {
            // Runs before the start-up swap, so trigger mode is already off when no trigger
            // collider is found.
            SetupTriggerCollider();
        }
        
        if (applyOnStart)
        {
            ApplyShaderToChildren();
        }
    }
    
    private void SetupTriggerCollider()
    {
        // Get the collider component we're attached to
        Collider parentCollider = GetComponent<Collider>();
        if (useTriggerCollider)
        {
            // Validate that the collider is set as a trigger
            if (parentCollider == null || !parentCollider.isTrigger)
            {
                Debug.LogError("AutoShaderApply: No trigger collider found! Please add a trigger collider.", this);
                // With this off, both trigger handlers return at once for the rest of this
                // component's life.
                useTriggerCollider = false;
            }
        }
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // The layer test shifts 1 by the other object's layer and masks it: for layer 8 that gives
        // 256, which passes only when bit 8 of targetLayers is set.
        if (!useTriggerCollider) return;
        
        // Check if the other object is in one of the target layers
        if ((targetLayers.value & (1 << other.gameObject.layer)) == 0) return;
        
        // Apply shader to the entering object
        ApplyShaderToObject(other.gameObject);
    }
    private void OnTriggerExit(Collider other)
    {
        // Uses the same layer test as entry, so an object swapped on entry is restored on exit
        // unless the mask or trigger mode changed in between.
        if (!useTriggerCollider) return;
        
        // Check if the other object is in one of the target layers
        if ((targetLayers.value & (1 << other.gameObject.layer)) == 0) return;
        
        // Restore original materials when object exits
        RestoreOriginalMaterials(other.gameObject);
    }
    private void ApplyShaderToObject(GameObject targetObject)
    {
        if (targetMaterial == null)
        {
            Debug.LogError("Target material is not assigned!", this);
            return;
        }
        
        // Get all renderers in the target object and its children
        Renderer[] objectRenderers = targetObject.GetComponentsInChildren<Renderer>(includeInactive);
        
        // Counts only renderers that received at least one new material; renderers with no slots
        // or only null slots are not counted.
        int processedCount = 0;
        foreach (Renderer renderer in objectRenderers)
        {
            // true records the original materials so the exit handler can put them back.
            if (ProcessRenderer(renderer, true))
            {
                processedCount++;
            }
        }
        
        if (showDebugInfo && processedCount > 0)
        {
            Debug.Log($"AutoShaderApply: Applied material to {processedCount} renderers on {targetObject.name}", this);
        }
    }
    
    private void RestoreOriginalMaterials(GameObject targetObject)
    {
        // Get all renderers in the target object and its children
        Renderer[] objectRenderers = targetObject.GetComponentsInChildren<Renderer>(includeInactive);
        
        int restoredCount = 0;
        foreach (Renderer renderer in objectRenderers)
        {
            // Renderers that were never recorded return false, so untouched children of the object
            // are skipped and not counted.
            if (RestoreRendererMaterials(renderer))
            {
                restoredCount++;
            }
        }
        
        if (showDebugInfo && restoredCount > 0)
        {
            Debug.Log($"AutoShaderApply: Restored {restoredCount} renderers on {targetObject.name}", this);
        }
    }
    
    private bool RestoreRendererMaterials(Renderer renderer)
    {
        if (renderer == null || !originalMaterials.ContainsKey(renderer))
        {
            return false;
        }
        
        // Restore the original materials
        renderer.sharedMaterials = originalMaterials[renderer];
        // The copies made for the swap are no longer used
        if (modifiedMaterials.TryGetValue(renderer, out Material[] swapped))
            foreach (Material material in swapped) Destroy(material);
        
        // Remove from dictionaries
        originalMaterials.Remove(renderer);
        // With both entries gone, a later entry records the renderer's current materials afresh.
        modifiedMaterials.Remove(renderer);
        
        return true;
    }
    
    [ContextMenu("Apply Shader to Children")]
    public void ApplyShaderToChildren()
    {
        if (targetMaterial == null)
        {
            Debug.LogError("Target material is not assigned!", this);
            return;
        }
        
        // Get all renderers in child objects
        Renderer[] childRenderers = GetComponentsInChildren<Renderer>(includeInactive);
        
        int processedCount = 0;
        foreach (Renderer renderer in childRenderers)
        {
            // false skips recording, so these renderers get no dictionary entries and the restore
            // paths leave them with the copies.
            if (ProcessRenderer(renderer, false))
            {
                processedCount++;
            }
        }
        
        // Logs even when nothing was processed, unlike the trigger path.
        if (showDebugInfo)
        {
            Debug.Log($"AutoShaderApply: Processed {processedCount} renderers with material {targetMaterial.name}", this);
        }
    }
    
    private bool ProcessRenderer(Renderer renderer, bool storeOriginal = true)
    {
        if (renderer == null)
        {
            return false;
        }
        
        // A renderer with no material slots yields an empty array, so nothing changes and the
        // method returns false.
        Material[] materials = renderer.sharedMaterials;
        bool wasModified = false;
        
        // Store original materials if requested and not already stored
        if (storeOriginal && !originalMaterials.ContainsKey(renderer))
        {
            // The references go into a new array, so the stored originals stay as read here when
            // the slots of materials are overwritten below.
            originalMaterials[renderer] = new Material[materials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                originalMaterials[renderer][i] = materials[i];
            }
        }
        
        for (int i = 0; i < materials.Length; i++)
        {
            // Null slots stay empty and every other slot gets its own copy; slots [Wood, null]
            // with a target named Glow become [Wood_Glow, null].
            if (materials[i] != null)
            {
                Material newMaterial = CreateNewMaterial(materials[i]);
                if (newMaterial != null)
                {
                    materials[i] = newMaterial;
                    wasModified = true;
                }
            }
        }
        
        if (wasModified)
        {
            // Assigned only when at least one slot changed.
            renderer.sharedMaterials = materials;
            
            // Store modified materials for potential restoration
            if (storeOriginal)
            {
                modifiedMaterials[renderer] = materials;
            }
        }
        
        return wasModified;
    }
    
    private Material CreateNewMaterial(Material originalMaterial)
    {
        // Returning null here makes ProcessRenderer keep that slot's original material.
        if (originalMaterial == null || targetMaterial == null)
        {
            return null;
        }
        
        // Create new material based on target material
        Material newMaterial = new Material(targetMaterial);
        newMaterial.name = originalMaterial.name + "_" + targetMaterial.name;
        
        // Transfer main texture if enabled
        if (transferMainTexture)
        {
            // Runs before TransferCommonProperties, which then sets tiling and offset on the same
            // _BaseMap slot.
            TransferMainTexture(originalMaterial, newMaterial);
        }
        
        // Transfer other common properties
        TransferCommonProperties(originalMaterial, newMaterial);
        
        return newMaterial;
    }

    
    private void TransferMainTexture(Material source, Material target)
    {
        Texture mainTexture = null;
        
        // Try to find the main texture using various property names
        foreach (string propertyName in texturePropertiesToTransfer)
        {
            // Names are tried in order and the first one present with a non-null texture wins; a
            // present property holding null keeps the search going.
            if (source.HasProperty(propertyName))
            {
                mainTexture = source.GetTexture(propertyName);
                if (mainTexture != null) break;
            }
        }
        
        // Fallback to material's mainTexture property
        if (mainTexture == null)
        {
            // Used only when no listed property yields a texture.
            mainTexture = source.mainTexture;
        }
        
        // Transfer to target material if texture exists and target has compatible property
        if (mainTexture != null && target.HasProperty("_BaseMap"))
        {
            // Only the target's _BaseMap receives the texture.
            target.SetTexture("_BaseMap", mainTexture);
            if (showDebugInfo)
            {
                Debug.Log($"Transferred texture '{mainTexture.name}' to _BaseMap for material '{target.name}'");
            }
        }
        else if (mainTexture != null)
        {
            // A source with no texture at all logs nothing here.
            Debug.LogWarning($"Target material doesn't have _BaseMap property. Texture '{mainTexture.name}' not transferred.", target);
        }
    }
    
    private void TransferCommonProperties(Material source, Material target)
    {
        // Transfer color
        if (source.HasProperty("_Color") && target.HasProperty("_BaseColor"))
        {
            // The source _Color is written to every matching target slot, so a target with both
            // _BaseColor and _Color gets it in both.
            target.SetColor("_BaseColor", source.GetColor("_Color"));
        }
        
        // Transfer color (for legacy materials)
        if (source.HasProperty("_Color") && target.HasProperty("_Color"))
        {
            target.SetColor("_Color", source.GetColor("_Color"));
        }
        
        // Transfer texture scaling and offset
        if (source.HasProperty("_MainTex") && target.HasProperty("_BaseMap"))
        {
            // Tiling and offset come only from _MainTex, even when the texture itself was found
            // under another listed property.
            Vector2 scale = source.GetTextureScale("_MainTex");
            Vector2 offset = source.GetTextureOffset("_MainTex");
            target.SetTextureScale("_BaseMap", scale);
            target.SetTextureOffset("_BaseMap", offset);
        }
    }
    
    [ContextMenu("Restore All Original Materials")]
    public void RestoreAllOriginalMaterials()
    {
        List<GameObject> objectsToRestore = new List<GameObject>();
        
        // Find all renderers that have been modified
        Renderer[] allRenderers = FindObjectsOfType<Renderer>();
        foreach (Renderer renderer in allRenderers)
        {
            if (modifiedMaterials.ContainsKey(renderer))
            {
                // Restoring an object also restores recorded renderers on its children, so later
                // entries in this list may find nothing left to restore.
                objectsToRestore.Add(renderer.gameObject);
            }
        }
        
        // Restore materials for each object
        foreach (GameObject obj in objectsToRestore)
        {
            RestoreOriginalMaterials(obj);
        }
        
        if (showDebugInfo)
        {
            Debug.Log($"AutoShaderApply: Restored materials for {objectsToRestore.Count} objects", this);
        }
    }
    
    [ContextMenu("Clear Material Cache")]
    public void ClearMaterialCache()
    {
        // Forgets the records without touching the renderers, so swapped renderers keep their
        // copies and can no longer be restored by this component.
        originalMaterials.Clear();
        modifiedMaterials.Clear();
        
        if (showDebugInfo)
        {
            Debug.Log("AutoShaderApply: Material cache cleared", this);
        }
    }
    
    // Validate in editor
    void OnValidate()
    {
        // Runs in the editor when values change and only warns; the runtime paths check for a
        // missing material again.
        if (targetMaterial == null)
        {
            Debug.LogWarning("Please assign a target material!", this);
        }
    }
}
