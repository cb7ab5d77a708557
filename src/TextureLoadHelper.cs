using UnityEngine;

/// <summary>
/// Only Start is defined and it is empty, so this component does nothing.
/// </summary>
public class TextureLoadHelper : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
	{
		
	}
}
