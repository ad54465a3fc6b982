/*
 * Bakes the listed materials into two 8x8 textures, one pixel per material, and writes them as PNG
 * files into the project's Materials folder. BakeTextures fills pixels column by column and leaves
 * the first pixel transparent.
 */
using UnityEngine;
using System.IO;

public class ultimateBaker : MonoBehaviour {

	public Material[] mats;
	public Material[] matsForInstancing;
	
	// Textury pro instanci zarazenou v malem terenu
	public Texture2D outputColor;
	public Texture2D outputSmoothness;
	public Material outputMaterial;
	public Material outputMaterialVariant;
	public const int rows = 8;

	// Instanciace texturi skopirovanim barev a smoothnessu (jedna barva na pixel), projit vsechny mozne barvy
	public void BakeTextures () {

		outputColor = new Texture2D (rows, rows);
		outputSmoothness = new Texture2D (rows, rows);

		int j = 0;
		for (int i = 0; i < rows; i++) {
			for (int k = 0; k < rows; k++) {
				// Pixel (0,0) stays clear, so material j lands at pixel index j+1; for example,
				// mats[0] goes to x=0, y=1.
				if (i == 0 && k == 0){
					outputColor.SetPixel (i, k, Color.clear);
					outputSmoothness.SetPixel (i, k, Color.clear);
				} else if (j < mats.Length){
					float metallic = mats [j].GetFloat ("_Metallic");
					float smoothness = mats [j].GetFloat ("_Glossiness");
					Color color = mats [j].color;
					outputColor.SetPixel (i, k, color);	
					// Metallic fills RGB and smoothness fills alpha.
					outputSmoothness.SetPixel (i, k, new Color(metallic, metallic, metallic, smoothness));
					j++;
				}
			}
		}
		outputColor.Apply ();
		outputSmoothness.Apply ();
		
		string saveLoc;
		byte[] bytes;
		
		bytes = outputColor.EncodeToPNG ();
		saveLoc = Application.dataPath + "/Materials/bakedColors.png";
		File.WriteAllBytes (saveLoc, bytes);
		
		bytes = outputSmoothness.EncodeToPNG ();
		saveLoc = Application.dataPath + "/Materials/bakedSmoothness.png";
		File.WriteAllBytes (saveLoc, bytes);
	}
}
