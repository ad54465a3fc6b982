/*
 * Keeps a static 400 by 400 grid over world x and z from -200 to 199, each cell listing the cars
 * and ground-level rails in it, so a vehicle can find nearby traffic without searching the scene.
 * buildCells must fill the grid before any other call. Cars move their entry with setCells as they
 * drive, rails register once, and getCells reports whether a train is on or next to a rail in a
 * position's cell and which cars lie in a small square around it. Scratch values are static fields
 * shared by all methods, so calls must not overlap.
 */
using UnityEngine;
using System.Collections.Generic;


public class vehicleNavigation : MonoBehaviour {
	
	public class cell{
		public List<CarScript> cars = new List<CarScript> ();
		public List<railScript_Tycoon> rails = new List<railScript_Tycoon>();
	}
	
	/// <summary>
	/// A point maps to cell floor(coord + 0.5) + 200, so each cell covers one unit centred on a
	/// whole coordinate: x = 3.4 gives 203, x = 3.6 gives 204.
	/// </summary>
	public static cell[,] roadTrafficData = new cell[400,400];
	public static Vector3 halfSquare = new Vector3 (.5f,0,.5f);
	
	public static void buildCells(){
		for(int i = 0; i < roadTrafficData.GetLength(0); i++){
			for(int j = 0; j < roadTrafficData.GetLength(1); j++){
				roadTrafficData[i,j] = new cell();
			}
		}
		
	}
	
	
	
	
	
	static CarScript car;
	
	
	//  autonav	
	public static void setCells(Vector3 position, ref int oldPosX, ref int oldPosZ, CarScript car){
		// The caller keeps the car's cell indices and passes them by ref; the car changes lists
		// only when its cell changes, and off-grid positions clamp to border cells.
		position += halfSquare;
		
		x = Mathf.Clamp( Mathf.FloorToInt(position.x) + 200 , 0,399);
		z = Mathf.Clamp( Mathf.FloorToInt(position.z) + 200 , 0,399);
		
		if( x != oldPosX || z != oldPosZ ){
			roadTrafficData[oldPosX,oldPosZ].cars.Remove(car);
			roadTrafficData[x,z].cars.Add(car);
			
			oldPosX = x;
			oldPosZ = z;
		}
	}//void

	public static void setCellsUnconditianaly(Vector3 position, ref int oldPosX, ref int oldPosZ, CarScript car){
		position += halfSquare;
		
		x = Mathf.Clamp( Mathf.FloorToInt(position.x) + 200 , 0,399);
		z = Mathf.Clamp( Mathf.FloorToInt(position.z) + 200 , 0,399);
		
		roadTrafficData[oldPosX,oldPosZ].cars.Add(car);

	}//void

	public static void setCells(Vector3 position,railScript_Tycoon rail){
		position += halfSquare;

		int x = Mathf.FloorToInt(position.x) + 200;
		int z = Mathf.FloorToInt(position.z) + 200 ;


		// Only rails lower than 0.1 are added to a cell here.
		if (rail.transform.position.y < .1f) {
			roadTrafficData[x,z].rails.Add(rail);
		}

	}



	static Vector3 res;
	static int x;
	static int z;
	static cell currentCell;

	static float distance;
	




	/// <summary>
	/// Returns false when a car in the point's cell is closer than distance on both axes, using the
	/// distance last set by getCells.
	/// </summary>
	public static bool getPointVerification(Vector3 point){

		x = Mathf.FloorToInt(point.x + 200.5f);
		z = Mathf.FloorToInt(point.z + 200.5f);
		
		currentCell = roadTrafficData [x , z];
		
		for(int i=0; i<currentCell.cars.Count; i++){
			
			car = currentCell.cars[i];
			
			
			if(car == null){
				currentCell.cars.RemoveAt(i);
			}else{
				if(Mathf.Abs(car.transform.position.x - point.x) < distance ){
					if(Mathf.Abs(car.transform.position.z - point.z) < distance ){
						
						
						
						return false;
					}
				}
			}
		}
		
		
		
		return true;
	}//void






	//  kedy je destrojovani rail tak vsetky vozidla na nom  havarovat a odstranit sa
	public static void cleanRoad(RoadScript road){
		// Crashes each car in the midpoint's cell whose current road is this one.
		res = road.midPoint.position + halfSquare;
		
		x = Mathf.FloorToInt(res.x);
		restX = res.x - x;
		
		z = Mathf.FloorToInt(res.z);
		restZ = res.z - z;
		
		x += 200;
		z += 200;
		
		currentCell = roadTrafficData [x , z];
		
		
		
		for(int i=0; i<currentCell.cars.Count; i++){
			
			car = currentCell.cars[i];
			
			
			if(car == null){
				currentCell.cars.RemoveAt(i);
			}else{
				if(car.onThisRoad == road){
					car.CrashIt();
				}
			}
		}//for
		
		
		
	}//void



	static float restX;
	static float restZ;


	static railScript_Tycoon cachedRail;
	
	/// <summary>
	/// Result holder the caller can pass back in, so its list is cleared rather than reallocated.
	/// </summary>
	public class outputCell{
		public bool hasTrain;
		public List<CarScript> cars = new List<CarScript>();
		
		public void clear(){
			cars.Clear();
			hasTrain = false;
		}
	}
	public static outputCell getCells(Vector3 position, bool bigCollider, outputCell outputCellInstance){

		res = position + halfSquare;
		
		x = Mathf.FloorToInt(res.x);
		restX = res.x - x;
		
		z = Mathf.FloorToInt(res.z);
		restZ = res.z - z;
		
		x = Mathf.Clamp(x + 200, 0, 399);
		z = Mathf.Clamp(z + 200, 0, 399);

		if (outputCellInstance == null) {
			outputCellInstance = new outputCell();
		} else {
			outputCellInstance.clear();
		}

		currentCell = roadTrafficData [x , z];

		//  trains
		distance = bigCollider ? .35f : .3f;
		for(int i=0; i<currentCell.rails.Count; i++){
			
			if(currentCell.rails[i] == null){
				currentCell.rails.RemoveAt(i);
				// Stepping back keeps the rail after a removed entry from being skipped.
				i--;
			}else{
				//  check the destination and approaching railScript


				cachedRail = currentCell.rails[i];


				// A train on this rail, on a rail joined to either end, or on a junction branch
				// marks a train, and the rail scan stops at the first hit.
				if(cachedRail.hasTrain || (cachedRail.FirstEnd != null && cachedRail.FirstEnd.hasTrain) || (cachedRail.SecondEnd != null && cachedRail.SecondEnd.hasTrain) ){

					outputCellInstance.hasTrain = true;

					break;
				}


				if(cachedRail.isJunction){
					if(cachedRail.junction.FE_vyhybka1 && cachedRail.junction.FE_vyhybka1.hasTrain){
						outputCellInstance.hasTrain = true;
						break;
					}
					if(cachedRail.junction.FE_vyhybka2 && cachedRail.junction.FE_vyhybka2.hasTrain){
						outputCellInstance.hasTrain = true;
						break;
					}

					if(cachedRail.junction.SE_vyhybka1 && cachedRail.junction.SE_vyhybka1.hasTrain){
						outputCellInstance.hasTrain = true;
						break;
					}
					if(cachedRail.junction.SE_vyhybka2 && cachedRail.junction.SE_vyhybka2.hasTrain){
						outputCellInstance.hasTrain = true;
						break;
					}
				}


				

			}//else
		}//for

		for(int i=0; i<currentCell.cars.Count; i++){
			
			car = currentCell.cars[i];
			
			
			if(car == null){
				currentCell.cars.RemoveAt(i);
			}else{
				
				if(Mathf.Abs(car.transform.position.x - position.x) < distance ){
					if(Mathf.Abs(car.transform.position.z - position.z) < distance ){

						outputCellInstance.cars.Add(car);
					}
				}

			}
		}


		// Within 0.4 of a cell edge the neighbouring column is searched too: x = 3.2 becomes 3.7,
		// restX 0.7, so column 204 past the edge at 3.5 is read. Between 0.4 and 0.6 no neighbour
		// is read.
		if(restX > .6f  && x < 399){
			currentCell = roadTrafficData [x + 1 , z];
			
			for(int i=0; i<currentCell.cars.Count; i++){
				
				car = currentCell.cars[i];

				if(car == null){
					currentCell.cars.RemoveAt(i);
				}else{

					if(Mathf.Abs(car.transform.position.x - position.x) < distance ){
						if(Mathf.Abs(car.transform.position.z - position.z) < distance ){

							outputCellInstance.cars.Add(car);
						}
					}

				}
			}
		}else if(restX < .4f && x > 0){
			
			currentCell = roadTrafficData [x - 1, z];
			
			for(int i=0; i<currentCell.cars.Count; i++){
				
				car = currentCell.cars[i];

				if(car == null){
					currentCell.cars.RemoveAt(i);
				}else{

					if(Mathf.Abs(car.transform.position.x - position.x) < distance ){
						if(Mathf.Abs(car.transform.position.z - position.z) < distance ){

							outputCellInstance.cars.Add(car);
						}
					}

				}
			}
			
		}//else
		
		
		// The same rule picks one neighbouring row on z; diagonal cells are not read.
		if(restZ > .6f && z < 399){
			currentCell = roadTrafficData [x, z + 1];
			
			for(int i=0; i<currentCell.cars.Count; i++){
				
				car = currentCell.cars[i];
				
				
				if(car == null){
					currentCell.cars.RemoveAt(i);
				}else{
					
					if(Mathf.Abs(car.transform.position.x - position.x) < distance ){
						if(Mathf.Abs(car.transform.position.z - position.z) < distance ){

							outputCellInstance.cars.Add(car);
						}
					}
					
				}
			}
		}else if(restZ < .4f && z > 0){
			
			currentCell = roadTrafficData [x, z - 1];
			
			for(int i=0; i<currentCell.cars.Count; i++){
				
				car = currentCell.cars[i];

				if(car == null){
					currentCell.cars.RemoveAt(i);
				}else{

					if(Mathf.Abs(car.transform.position.x - position.x) < distance ){
						if(Mathf.Abs(car.transform.position.z - position.z) < distance ){

							outputCellInstance.cars.Add(car);
						}
					}

				}
			}
			
		}//else
		
		return outputCellInstance;		
	}
	
	
}
