/*
 * Wires both buttons once at start: one starts the assigned train when one is set, the other hides
 * this canvas.
 */
using UnityEngine;
using UnityEngine.UI;

public class VehicleCanvasManager : MonoBehaviour
{
	public TrainScript train;
	public VehicleScript vehicle;
	public Button startVehicle;
	public Button backVehicle;

	void Start()
	{
		startVehicle.onClick.AddListener (delegate {if (train) {train.StartTrain ();} });
		backVehicle.onClick.AddListener (delegate {gameObject.SetActive (false);});
	}

	public void activateIt()
	{
	}
}
