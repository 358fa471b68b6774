using UnityEngine;

// image effect on the camera: tints the picture with color while enabled (Init makes the tint material)
public class MyColorCorrection : MonoBehaviour
{
	public Color color = Color.white;

	Material material;

	public void Init()
	{
		if (!material)
		{
			material = new Material(Shader.Find("Hidden/MyColorCorrection"));
		}
		material.color = color;
	}
}
