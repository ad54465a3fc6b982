/*
 * Holds references to many CurveData components as public fields, which Unity shows and serializes
 * in the Inspector, and publishes itself through a static instance so other scripts can reach them
 * without searching the scene. It only stores references; no curve is built or changed here.
 */
using UnityEngine;

public class CurveManager : MonoBehaviour {

	/// <summary>
	/// Set only in Awake: before that it is null, and with more than one CurveManager the last one
	/// to wake replaces the others.
	/// </summary>
	public static CurveManager instance;

	public CurveData BridgeRamp;
	public CurveData BridgeRampRoadUp;
	public CurveData PlaneTurn;
	/* 4,5 */
	public CurveData SmallCurve_0_45;
	public CurveData SmallCurve_45_0;
	public CurveData SmallCurve_45_90;
	public CurveData SmallCurve_90_45;
	public CurveData SmallCurve_90_135;
	public CurveData SmallCurve_135_90;
	public CurveData SmallCurve_135_180;
	public CurveData SmallCurve_180_135;
	/* 4,5 - konce */

	/* 4 */
	public CurveData ExtraSmallCurve_0_45;
	public CurveData ExtraSmallCurve_45_0;
	public CurveData ExtraSmallCurve_45_90;
	public CurveData ExtraSmallCurve_90_45;
	public CurveData ExtraSmallCurve_90_135;
	public CurveData ExtraSmallCurve_135_90;
	public CurveData ExtraSmallCurve_135_180;
	public CurveData ExtraSmallCurve_180_135;

	public CurveData ExtraSmallCurve_0_225;
	public CurveData ExtraSmallCurve_180_225;

	public CurveData ExtraSmallCurve_0_315;
	public CurveData ExtraSmallCurve_270_225;
	public CurveData ExtraSmallCurve_270_315;
	public CurveData ExtraSmallCurve_315_0;
	public CurveData ExtraSmallCurve_315_270;
	public CurveData ExtraSmallCurve_225_270;
	public CurveData ExtraSmallCurve_225_180;
	/* 4 - konec */
	/* AdvLvl 0 */
	public CurveData vyhybka0;
	public CurveData vyhybka90;
	public CurveData vyhybka180;
	public CurveData vyhybka270;
	/* AdvLvl 1 */
	public CurveData vyhybka2_0;
	public CurveData vyhybka2_90;
	public CurveData vyhybka2_180;
	public CurveData vyhybka2_270;
	/* AdvLvl 2 */
	public CurveData vyhybka3_0;
	public CurveData vyhybka3_90;
	public CurveData vyhybka3_180;
	public CurveData vyhybka3_270;

	//Silnice
	public CurveData silnice_CurveRight;
	public CurveData silnice_CurveRight90;
	public CurveData silnice_CurveRight180;
	public CurveData silnice_CurveRight270;
	public CurveData silnice_CurveLeft;
	public CurveData silnice_CurveLeft90;
	public CurveData silnice_CurveLeft180;
	public CurveData silnice_CurveLeft270;

	//stanice
	public CurveData stanice_Inner_lvl1, stanice_Inner_lvl1_90, stanice_Inner_lvl1_180, stanice_Inner_lvl1_270;
	public CurveData stanice_Outer_lvl1, stanice_Outer_lvl1_90, stanice_Outer_lvl1_180, stanice_Outer_lvl1_270;
	
	public CurveData stanice_Inner_lvl2, stanice_Inner_lvl2_90, stanice_Inner_lvl2_180, stanice_Inner_lvl2_270;
	public CurveData stanice_Outer_lvl2, stanice_Outer_lvl2_90, stanice_Outer_lvl2_180, stanice_Outer_lvl2_270;
	
	public CurveData stanice_Inner_lvl3, stanice_Inner_lvl3_90, stanice_Inner_lvl3_180, stanice_Inner_lvl3_270;
	public CurveData stanice_Outer_lvl3, stanice_Outer_lvl3_90, stanice_Outer_lvl3_180, stanice_Outer_lvl3_270;

	//stanice - vyjezdy
	public CurveData stanice_Inner_exitContinue, stanice_Inner_exitLeft, stanice_Inner_exitRight, stanice_Inner_exitNarrow;
	public CurveData stanice_Inner_90_exitContinue, stanice_Inner_90_exitLeft, stanice_Inner_90_exitRight, stanice_Inner_90_exitNarrow;
	public CurveData stanice_Inner_180_exitContinue, stanice_Inner_180_exitLeft, stanice_Inner_180_exitRight, stanice_Inner_180_exitNarrow;
	public CurveData stanice_Inner_270_exitContinue, stanice_Inner_270_exitLeft, stanice_Inner_270_exitRight, stanice_Inner_270_exitNarrow;

	//stanice - terminal
	public CurveData stanice_InRight0, stanice_InRight90, stanice_InRight180, stanice_InRight270;
	public CurveData stanice_InLeft0, stanice_InLeft90, stanice_InLeft180, stanice_InLeft270;

	//stanice - pruchozi
	public CurveData stanice_OutRight0, stanice_OutRight90, stanice_OutRight180, stanice_OutRight270;
	public CurveData stanice_OutLeft0, stanice_OutLeft90, stanice_OutLeft180, stanice_OutLeft270;

	//Zpatecky
	public CurveData turnBack0;
	public CurveData turnBack90;
	public CurveData turnBack180;
	public CurveData turnBack270;

	/// <summary>
	/// Unity runs Awake on active objects before any Start, so scripts that read instance in Start
	/// or later find it set.
	/// </summary>
	void Awake(){
		instance = this;
	}
}
