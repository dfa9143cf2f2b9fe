/*
 * Merges every child mesh filter, including this object's own, into one world-space mesh on this
 * object. It hides the other child objects and gives the result the material of the last filter.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class BatchMeshes : MonoBehaviour {
	void Start() {
		MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
		CombineInstance[] combine = new CombineInstance[filters.Length];
		int i = 0;
		Material material = null;
		while (i < filters.Length) {
			combine[i].mesh = filters[i].sharedMesh;
			combine[i].transform = filters[i].transform.localToWorldMatrix;
			material = filters[i].renderer.material;
			if (filters[i].gameObject != gameObject) {
				filters[i].gameObject.SetActive(false);
			}
			i++;
		}
		transform.GetComponent<MeshFilter>().mesh = new Mesh();
		transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
		transform.renderer.material = material;
		transform.gameObject.SetActive(true);
		// The combined vertices are baked with world matrices, so the position is zeroed to avoid
		// offsetting them a second time.
		transform.position = Vector3.zero;
	}
}
