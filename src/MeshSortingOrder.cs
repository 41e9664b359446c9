/*
 * Forces the SkinnedMeshRenderer on the same object to use the sorting layer name and order set in
 * the inspector. It applies them in Awake and OnValidate, and each Update puts them back if
 * something else changed them.
 */
using UnityEngine;

public class MeshSortingOrder : MonoBehaviour
{
	public string layerName;
	public int order;
    SkinnedMeshRenderer rend;

    void Awake()
    {
        rend = GetComponent<SkinnedMeshRenderer>();
        rend.sortingLayerName = layerName;
        rend.sortingOrder = order;
    }
    public void Update()
    {
        // Compares before assigning, so the renderer is written only when its values have drifted.
        if (rend.sortingLayerName != layerName)
        {
            rend.sortingLayerName = layerName;
        }
        if (rend.sortingOrder != order)
        {
            rend.sortingOrder = order;
        }
    }

    public void OnValidate()
    {
        rend = GetComponent<SkinnedMeshRenderer>();
        rend.sortingLayerName = layerName;
        rend.sortingOrder = order;
    }
}
