/*
 * Samples a precomputed path on the XZ plane at a normalized time (Y is always 0), blending
 * linearly between stored samples and averaging nearby rotation samples.
 */
using UnityEngine;

public class CurveData : MonoBehaviour {

	public int samplesCount = 100;
	public int samplesCountP1 = 101;
	public float samplesCountInv = 0.01f;

	public float[] interpolatedX;
	public float[] interpolatedZ;
	public float[] interpolatedRotation;

	public Vector3 getPointInterpolated(float evaluationTime, out float rotation){
		evaluationTime *= samplesCount;

		// Example with samplesCount 100: time 0.505 becomes 50.5, so i is 50, the fraction is 0.5
		// and i2 is 51; since i2 can reach samplesCount, every array needs samplesCount + 1
		// entries.
		int i = Mathf.Clamp (Mathf.FloorToInt (evaluationTime), 0, samplesCount - 1);
		evaluationTime = Mathf.Max(evaluationTime - i, 0);
		int i2 = Mathf.Min(i + 1, samplesCount);

		rotation = (Mathf.Lerp(interpolatedRotation[Mathf.Max(i - 2, 0)], interpolatedRotation[Mathf.Max(i - 1, 0)], evaluationTime) +
			Mathf.Lerp(interpolatedRotation[i2], interpolatedRotation[Mathf.Min(i + 2, samplesCount)], evaluationTime)) / 2f;
		
		return Vector3.Lerp(new Vector3(interpolatedX[i], 0, interpolatedZ[i]), 
			new Vector3(interpolatedX[i2], 0, interpolatedZ[i2]), 
			evaluationTime);
	}

}
