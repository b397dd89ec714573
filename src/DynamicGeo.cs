/*
 * Base for components that build their mesh in code and drive their own copy of a material.
 * RefreshGeo makes sure a MeshFilter and a MeshRenderer exist, gives the renderer a clone of
 * `material`, lets the subclass fill the mesh through SetupGeo, and then writes the named float
 * and color parameters into the clone. The mesh and the clone are serialized but hidden, so they
 * persist in the scene and are reused while they stay valid. The material is re-cloned when
 * `material` is swapped. Awake rebuilds once when refreshGeoOnAwake is set, and Update rebuilds
 * every frame in the editor outside play mode when updateInEditMode is set.
 */
using UnityEngine;

[System.Serializable]
public class DynamicGeoFloatParam {
    /// <summary>
    /// Passed to Material.SetFloat as the shader property name.
    /// </summary>
    public string name;
    public float value;
}

[System.Serializable]
public class DynamicGeoColorParam {
    public string name;
    public Color value;
}

[ExecuteInEditMode]
public abstract class DynamicGeo : MonoBehaviour {

    #region Assignables
    public Material material;

    public DynamicGeoFloatParam[] floatParams;
    public DynamicGeoColorParam[] colorParams;

    /// <summary>
    /// The mesh this component builds into and assigns to its MeshFilter.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Mesh clonedMesh;
    [SerializeField]
    [HideInInspector]
    private Material clonedMaterial;
    /// <summary>
    /// The material the clone was made from; its instance ID is compared with `material` to notice
    /// a swap.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private Material clonedMaterialSource;    
    #endregion
    
    #region Override points
    public abstract void SetupGeo(Mesh mesh); 
    #endregion
    
    #region Properties
    public bool updateInEditMode = true;
    public bool refreshGeoOnAwake = true;

    /// <summary>
    /// Reading this property also re-links the mesh to the MeshFilter, which repairs a filter whose
    /// mesh was replaced.
    /// </summary>
    protected Mesh ClonedMesh { 
        get 
        {
            UpdateClonedMesh();
            return clonedMesh;
        }
        
    }
    protected Material ClonedMaterial {
        get
        {
            UpdateClonedMaterial();
            return clonedMaterial;
        }
    }    
    #endregion

    #region Monobehaviour
    public void Awake() {
        // In play mode with refreshGeoOnAwake, any mesh and material already on the object are
        // released first, so the rebuild starts from fresh objects.
        EnsureMeshFilterCreated(false);
        EnsureMeshRendererCreated(false);

        if (refreshGeoOnAwake)
        {
            // Outside play mode the serialized mesh and clone are kept, so the rebuild reuses
            // them.
            if (Application.isPlaying)
            {
                clonedMesh = null;
                clonedMaterial = null;
                GetComponent<MeshFilter>().sharedMesh = null;
                GetComponent<MeshRenderer>().sharedMaterial = null;
            }
            RefreshGeo();
        }
    }
    #endregion

    /// <summary>
    /// Passing true destroys the filter's current mesh with DestroyImmediate. A newly added filter
    /// takes that path too, though it has no mesh yet. Awake and RefreshGeo pass false, which keeps
    /// the existing mesh.
    /// </summary>
    public void EnsureMeshFilterCreated(bool deleteCurrentAsset) {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (meshFilter == null) {
            meshFilter = gameObject.AddComponent<MeshFilter>();
            deleteCurrentAsset = true;
        }
        if (deleteCurrentAsset) {
            if (meshFilter.sharedMesh != null) {
                DestroyImmediate(meshFilter.sharedMesh);
            }
            meshFilter.sharedMesh = null;
        }
    }
    public void EnsureMeshRendererCreated(bool deleteCurrentAsset) {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        if(meshRenderer == null) {
            meshRenderer = gameObject.AddComponent<MeshRenderer>();
            deleteCurrentAsset = true;
        }

        if(deleteCurrentAsset) {
            if (meshRenderer.sharedMaterial != null) {
                DestroyImmediate(meshRenderer.sharedMaterial);
            }
            meshRenderer.sharedMaterial = null;
        }
    }

    private void CleanUp()
    {
        if (clonedMaterial != null)
        {
            DestroyImmediate(clonedMaterial);
            clonedMaterial = null;
        }
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.sharedMaterial = meshRenderer.material = null;
    }

    private void UpdateClonedMesh()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();

        // Reuses the component's own mesh first, otherwise adopts whatever mesh the filter holds,
        // and only creates a new Mesh when both are missing.
        if (clonedMesh == null)
        {
            if (meshFilter.sharedMesh == null)
            {
                clonedMesh = meshFilter.sharedMesh = new Mesh();
            }
            else
            {
                clonedMesh = meshFilter.sharedMesh;
            }
            clonedMesh.name = "Mesh_" + name;
        }
        else
        {
            meshFilter.sharedMesh = clonedMesh;
        }
    }

    private void UpdateClonedMaterial()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        
        // Without a clone, a new copy of `material` is made whatever the renderer currently holds,
        // and it is named after the source material and the GameObject.
        if (clonedMaterial == null)
        {
            if (meshRenderer.sharedMaterial == null)
            {
                meshRenderer.sharedMaterial = clonedMaterial = new Material(material);
                clonedMaterial.name = clonedMaterial.name + "_" + name;
            }
            else
            {
                meshRenderer.sharedMaterial = clonedMaterial = new Material(material);
                clonedMaterial.name = clonedMaterial.name + "_" + name;
            }

            clonedMaterialSource = material;
        }
        else if (clonedMaterialSource.GetInstanceID() != material.GetInstanceID())
        {
            DestroyImmediate(clonedMaterial);
            clonedMaterial = null;
            UpdateClonedMaterial();
        }
        else
        {
            // Puts the clone back on the renderer in case something else replaced it.
            meshRenderer.sharedMaterial = clonedMaterial;
        }
    }

    public void RefreshGeo() {
        EnsureMeshFilterCreated(false);
        EnsureMeshRendererCreated(false);

        // The material is cloned before SetupGeo and RefreshParams, because RefreshParams writes
        // into clonedMaterial.
        UpdateClonedMaterial();
               
        SetupGeo(ClonedMesh);

        RefreshParams();
    }

    /// <summary>
    /// Expects clonedMaterial to have been set by an earlier RefreshGeo; null arrays are skipped.
    /// </summary>
    public void RefreshParams()
    {
        if (floatParams != null)
        {
            for (int i = 0; i < floatParams.Length; i++)
            {
                clonedMaterial.SetFloat(floatParams[i].name, floatParams[i].value);
            }
        }

        if (colorParams != null)
        {
            for (int i = 0; i < colorParams.Length; i++)
            {
                clonedMaterial.SetColor(colorParams[i].name, colorParams[i].value);
            }
        }
    }

    #region Monobehaviour
    public void Update() 
    {
        // Because the class is ExecuteInEditMode, this rebuilds the mesh and material on every
        // editor frame while the game is not playing.
        if (updateInEditMode && Application.isEditor && !Application.isPlaying)
            RefreshGeo();
    }
    #endregion
}
