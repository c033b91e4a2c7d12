/*
 * Holds an inspector-assigned array of particle prefabs and has no behaviour.
 */
using UnityEngine;

public class FXBlock : MonoBehaviour
{
	public GameObject[] particlePrefabs;
}
