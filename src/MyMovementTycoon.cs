/*
 * Moves a top-down camera each frame and, depending on a build, move or destroy mode, positions a
 * placement preview and instantiates prefabs, or removes rails, roads and trees under the cursor.
 * Update first gathers a local move vector from keys, screen-edge scrolling, left-drag panning and
 * the wheel, and rotates on right or middle drag or Q/E. It then runs the mode's logic, turns the
 * vector into world space and clamps the result to a box. Preview is shared state: one GameObject
 * reference switched between the selected piece, CrossPreview and CrossPreviewGray, with the price
 * display shown and hidden alongside it. The public set methods choose mode and structure type,
 * while GameManager.rotation holds the shared orientation index.
 */
using System.Collections.Generic;
using UnityEngine;

public class MyMovementTycoon : MonoBehaviour
{

    /// <summary>
    /// Upper bound for camera height in the final clamp; the lower bound is fixed at 0.605.
    /// </summary>
    public float maxHeight = 35;
    /// <summary>
    /// Chooses the snapping, rotation-step and placement rules used in the build branch of Update.
    /// </summary>
    private enum structureType
    {
        paths,
        stations,
        roads,
        tunnels,
        trees
    }
    /// <summary>
    /// Mouse rotation multiplies the per-frame pixel delta by these, so at 0.1 a 20 pixel vertical
    /// move changes pitch by 2 degrees.
    /// </summary>
    public float vertSensibility = 0.1f;
    public float horSensibility = 0.25f;
    /// <summary>
    /// MoveSensibility is the per-frame step for keys and edges; ScrollSensibility is the step per
    /// wheel unit.
    /// </summary>
    public float MoveSensibility = 0.1f;
    public float ScrollSensibility = 0.25f;

    /// <summary>
    /// Screen fractions for edge scrolling: a cursor left of 5% of the width pans left, right of
    /// 95% pans right, and likewise for top and bottom. Edge scrolling is ignored while
    /// mouse-rotating.
    /// </summary>
    public float leftSideMovePercent = 0.05f, RightSideMovePercent = 0.95f, topSideMovePercent = 0.95f, downSideMovePercent = 0.05f;

    /// <summary>
    /// Drag-pan factors per pixel, multiplied by camera height so a drag covers more ground higher
    /// up: a 100 pixel horizontal drag at height 20 gives 100 * 0.0001 * 20 = 0.2 units.
    /// </summary>
    public float grabSensibility = 0.0001f, grabSensibilityVert= 0.0025f;

    /// <summary>
    /// While set, the camera is shifted each frame by the target's displacement since lastVector.
    /// </summary>
    public Transform followThis;
    public Vector3 lastVector;
    /// <summary>
    /// Static, so it is shared by every instance; it flips both rotation and drag-pan direction.
    /// </summary>
    public static bool invertMouse = false;

    public KeyCode forwardMove = KeyCode.W;
    public KeyCode backardMove = KeyCode.S;
    public KeyCode forwardMoveAlt = KeyCode.UpArrow;
    public KeyCode backardMoveAlt = KeyCode.DownArrow;
    public KeyCode leftMove = KeyCode.A;
    public KeyCode rightMove = KeyCode.D;
    public KeyCode leftMoveAlt = KeyCode.LeftArrow;
    public KeyCode rightMoveAlt = KeyCode.RightArrow;

    public KeyCode leftRot = KeyCode.Q;
    public KeyCode rightRot = KeyCode.E;
    public KeyCode fastMove = KeyCode.LeftShift;
    public KeyCode upMove = KeyCode.LeftAlt;
    public KeyCode downMove = KeyCode.LeftControl;
    public KeyCode menuButton = KeyCode.Escape;

    /// <summary>
    /// Position and index of the last single-click placement, used to skip repeat clicks on the
    /// same spot. The start values cannot match a real placement, because the preview's y is always
    /// set to 0 and rotation only wraps within 0 to 7.
    /// </summary>
    private Vector3 lastBuild = new Vector3(1000,-50,1000);
    private int lastRotation = 10;


    /// <summary>
    /// True from the left press to its release while drag-building paths, roads or trees.
    /// </summary>
    public bool holdingKeys;

    /// <summary>
    /// Previous frame's cursor position; rotation and drag-pan use the difference from it.
    /// </summary>
    Vector3 mousePosOld = Vector3.zero;
    /// <summary>
    /// Recomputed each frame; false when the cursor is in the bottom eighth of the screen or the
    /// GUI's minimap check fails.
    /// </summary>
    public bool unlockedKeys = false;
    /// <summary>
    /// Set when the preview is hidden because the cursor left the usable area, so it is hidden and
    /// shown again only once per transition and not every frame.
    /// </summary>
    private bool lockedPrev = false;

    public GameObject Preview;
    public Camera cam;
    public bool removeTrees;
    /// <summary>
    /// Terrain layer 8 only; used to place previews and crosses on the ground.
    /// </summary>
    const int layermaskTerrain = (1 << 8);
    /// <summary>
    /// Layers 0 and 12; Update treats layer 12 hits as roads.
    /// </summary>
    public const int layermaskDefault = (1 << 12) | (1 << 0);
    /// <summary>
    /// Layers 0 and 8 for tree removal.
    /// </summary>
    const int treeRemoveMask = (1 << 0) | (1 << 8);
    Vector3 mousePos;
    private enum mode
    {
        build,
        move,
        destroy
    }
    /// <summary>
    /// The camera starts in move mode.
    /// </summary>
    private mode mod = mode.move;
    private structureType sType;
    public transportType tType;
    public enum transportType
    {
        trains,
        lorries,
        planes
    }

    /// <summary>
    /// Returns to move mode; build and destroy logic stops running.
    /// </summary>
    public void setOverviewMode()
    {
        mod = mode.move;
    }
    /// <summary>
    /// Resets the shared rotation index to 0, which lies on the even values 0, 2, 4 and 6 that
    /// non-path pieces step through.
    /// </summary>
    public void setStationType()
    {
        GameManager.rotation = 0;
        sType = structureType.stations;
    }
    public void setPathType()
    {
        sType = structureType.paths;
    }
    public void setTreeType()
    {
        sType = structureType.trees;
    }
    public void setRoadType()
    {
        sType = structureType.roads;
    }
    public void setRoadTunelType()
    {
        sType = structureType.tunnels;
    }
    /// <summary>
    /// Shows the current preview and the price display if a preview is assigned.
    /// </summary>
    public void setBuildMode()
    {
        mod = mode.build;
        if (Preview)
        {
            activatePreview();
        }
    }
    /// <summary>
    /// Shows the preview without turning on the price display; destroy logic then swaps it for a
    /// cross.
    /// </summary>
    public void setDestroyMode()
    {
        mod = mode.destroy;
        if (Preview)
        {
            Preview.SetActive(true);
        }
    }

    /// <summary>
    /// Works as a toggle: if something is already followed, the call only stops following and
    /// ignores trans. Recording the position first makes the first followed frame add zero offset.
    /// </summary>
    public void setFollow(Transform trans)
    {
        if (followThis != null)
        {
            followThis = null;
            return;
        }
        followThis = trans;
        lastVector = trans.position;
        
    }
    public void unsetFollow()
    {
        followThis = null;
    }
    /// <summary>
    /// True in every mode except destroy.
    /// </summary>
    public bool getNonDestroy()
    {
        return mod != mode.destroy;
    }

    public static MyMovementTycoon builderInstance;
    /// <summary>
    /// Publishes this instance statically and gives the minimap this camera's transform.
    /// </summary>
    private void Start()
    {
        builderInstance = this;
        minimapScript.newTransform = transform;
    }

    public bool hasNoFocus;
    /// <summary>
    /// Update returns at once while the window lacks focus, so no input is read.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        hasNoFocus = !focus;
    }
    public dataDisplay dataDisplayLoc;
    void Update()
    {
        if (hasNoFocus)
        {
            return;
        }
        mousePos = Input.mousePosition;
        // Example: with a 1080 pixel screen, a cursor at y = 100 gives 0.093, which is at most
        // 0.125, so keys stay locked.
        unlockedKeys = !(mousePos.y/Screen.height <= 0.125f) && GUI_Tycoon.instance.getMinimapBypass();
        Vector3 move = Vector3.zero;
        bool mouseRotation = false;
        // Right or middle drag rotates: vertical delta changes pitch and horizontal delta changes
        // yaw. Pitch is clamped to 15–75 degrees so the camera always looks down at an angle.
        // mouseRotation then turns off edge scrolling for this frame.
        if (Input.GetMouseButton(1)||Input.GetMouseButton(2))
        {
            Vector3 rotateAmount = new Vector3((-mousePosOld.y + mousePos.y) * vertSensibility, (mousePosOld.x - mousePos.x) * horSensibility, 0);
            if (invertMouse)
            {
                rotateAmount *= -1;
            }
            rotateAmount += transform.eulerAngles;
            rotateAmount.x = Mathf.Clamp(rotateAmount.x, 15, 75);
            transform.eulerAngles = rotateAmount;
            mouseRotation = true;
        }
        Vector3 screenRatio = new Vector3(mousePos.x / Screen.width, mousePos.y / Screen.height, 0);

        // Forward assigns +step and backward subtracts, so holding both gives 0; left and right
        // work the same way.
        if (Input.GetKey(forwardMove) || Input.GetKey(forwardMoveAlt) || (screenRatio.y > topSideMovePercent && !mouseRotation))
        {
            move.z = MoveSensibility;
        }


        if (Input.GetKey(leftRot))
        {
            // Yaw turns at 60 degrees per second, or 120 with fastMove. Unscaled delta time keeps
            // it working when Time.timeScale is 0.
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y - Time.unscaledDeltaTime * (Input.GetKey(fastMove) ? 120 : 60), transform.eulerAngles.z);
        }
        
        if (Input.GetKey(rightRot))
        {
            transform.eulerAngles = new Vector3(transform.eulerAngles.x, transform.eulerAngles.y + Time.unscaledDeltaTime * (Input.GetKey(fastMove) ? 120 : 60), transform.eulerAngles.z);
        }

        if (Input.GetKey(backardMove) || Input.GetKey(backardMoveAlt) || (screenRatio.y < downSideMovePercent && !mouseRotation))
        {
            move.z -= MoveSensibility;
        }
        if (Input.GetKey(leftMove) || Input.GetKey(leftMoveAlt) || (screenRatio.x < leftSideMovePercent && !mouseRotation))
        {
            move.x = -MoveSensibility;
        }
        if (Input.GetKey(rightMove) || Input.GetKey(rightMoveAlt) || (screenRatio.x > RightSideMovePercent && !mouseRotation))
        {
            move.x += MoveSensibility;
        }


        // Build and destroy handling runs outside the GUI overview mode, or in any GUI mode once
        // the tree structure type is chosen.
        if (GUI_Tycoon.instance.currentMode != GUI_Tycoon.mode.overview || sType==structureType.trees)
        {
            if (unlockedKeys)
            {
                if (mod == mode.build)
                {
                    // If the GUI rejects the cursor point, the else branch hides the preview once.
                    if (GUI_Tycoon.instance.verifyPointOnScreen())
                    {
                        if (lockedPrev)
                        {
                            activatePreview();
                            lockedPrev = false;
                        }
                        if (sType != structureType.trees)
                        {
                            // Wheel up or R steps the orientation forward, wheel down or T steps
                            // it back. Trees do not rotate.
                            if (Input.mouseScrollDelta.y > 0 || Input.GetKeyDown(KeyCode.R))
                            {
                                
                                // Paths have eight orientations of 45 degrees. After a change the
                                // old preview is hidden before GameManager.selectRail supplies a
                                // new one, and the price tag is refreshed. The yaw uses the index
                                // folded into 0–3: index 5 gives 1, so 45 degrees. Indices 4–7
                                // therefore share yaw with 0–3 and differ only in the piece
                                // selectRail returns and the offset applied below.
                                if (sType == structureType.paths)
                                {
                                    GameManager.rotation += 1;
                                    if (GameManager.rotation > 7)
                                    {
                                        GameManager.rotation = 0;
                                    }
                                    deactivatePreview();
                                    Preview = GameManager.instance.selectRail();
                                    activatePreview();
                                    GUI_Tycoon.instance.updatePriceTagValue();
                                    float rotExit = GameManager.rotation;
                                    if (rotExit > 3)
                                    {
                                        rotExit -= 4;
                                    }
                                    Preview.transform.eulerAngles = new Vector3(0, 45 * rotExit, 0);
                                }
                                else
                                {
                                    // Other pieces step by 2 through 0, 2, 4, 6, which is 90
                                    // degree turns: 6 + 2 = 8 wraps to 0.
                                    GameManager.rotation += 2;
                                    if (GameManager.rotation > 6 )
                                    {
                                        GameManager.rotation = 0;
                                    }
                                    Preview.transform.eulerAngles = new Vector3(0, 45 * GameManager.rotation, 0);
                                }
                                    
                                

                            }
                            // Reverse step: for paths 0 - 1 wraps to 7; for other pieces 0 - 2
                            // wraps to 6.
                            if (Input.mouseScrollDelta.y < 0 || Input.GetKeyDown(KeyCode.T))
                            {

                                if (sType == structureType.paths)
                                {
                                    GameManager.rotation -= 1;
                                    if (GameManager.rotation < 0)
                                    {
                                        GameManager.rotation = 7;
                                    }
                                    deactivatePreview();
                                    Preview = GameManager.instance.selectRail();
                                    activatePreview();
                                    GUI_Tycoon.instance.updatePriceTagValue();
                                    float rotExit = GameManager.rotation;
                                    if (rotExit > 3)
                                    {
                                        rotExit -= 4;
                                    }
                                    Preview.transform.eulerAngles = new Vector3(0, 45 * rotExit, 0);
                                }
                                else
                                {
                                    GameManager.rotation -= 2;
                                    if (GameManager.rotation < 0)
                                    {
                                        GameManager.rotation = 6;
                                    }
                                    Preview.transform.eulerAngles = new Vector3(0, 45 * GameManager.rotation, 0);
                                }
                                
                                

                            }
                        }
                        RaycastHit hit;
                        // If the ray misses terrain within 100 units, the preview keeps its last
                        // position.
                        if (Physics.Raycast(cam.ScreenPointToRay(mousePos),out hit, 100, layermaskTerrain))
                        {
                            Vector3 pointe = hit.point;
                            // Lorry stations snap to half-unit offsets: x = 3.3 rounds to 3, then
                            // becomes 2.5.
                            if (sType == structureType.stations &&  tType == transportType.lorries)
                            {
                                pointe.x = Mathf.Round(pointe.x) - 0.5f;
                                pointe.z = Mathf.Round(pointe.z) - 0.5f; ;
                            } else if (sType != structureType.trees)
                            {
                                // For indices 4–7 the point is pushed forward along the preview's
                                // own z axis, by 1.4143 when GameManager.diagonal is set and by 1
                                // otherwise, before snapping to whole units (3.6 becomes 4).
                                if (GameManager.rotation > 3)
                                {
                                    if (GameManager.diagonal)
                                    {
                                        pointe += Preview.transform.TransformVector(new Vector3(0, 0, 1.4143f));
                                    } else
                                    {
                                        pointe += Preview.transform.TransformVector(new Vector3(0, 0, 1));
                                    }

                                }
                                pointe.x = Mathf.Round(pointe.x);
                                pointe.z = Mathf.Round(pointe.z);
                            } else
                            {
                                // Trees snap to cell centres: x = 3.6 floors to 3 and becomes 3.5.
                                pointe.x = Mathf.Floor(pointe.x) + .5f;
                                pointe.z = Mathf.Floor(pointe.z) + .5f;
                            }
                            // Height is forced to 0, so the preview sits on the ground plane
                            // whatever terrain height was hit.
                            pointe.y = 0;
                            Preview.transform.position = pointe;
                        }

                        if (GameManager.instance.selectedPrefab != null)
                        { 
                            // Paths, roads and trees are placed continuously while the left button
                            // is held; stations and tunnels need one click each.
                            if ( sType != structureType.stations && sType != structureType.tunnels)
                            {
                                // Releasing clears the last-placed references, so the next stroke
                                // can start on the same cell.
                                if (Input.GetMouseButtonUp(0))
                                {
                                    holdingKeys = false;
                                    railScript_Tycoon.lastPlacedRail = null;
                                    RoadScript.lastPlacedRoad = null;
                                } else if (Input.GetMouseButtonDown(0))
                                {
                                    holdingKeys = true;
                                }
                                if (sType == structureType.roads)
                                {
                                    if (Input.GetMouseButton(0))
                                    {
                                        
                                        // Roads are placed only when there is no previous road or
                                        // the preview differs from it in position or rotation, so
                                        // a held button doesn't stack copies on one cell.
                                        if ((RoadScript.lastPlacedRoad == null || RoadScript.lastPlacedRoad.transform.position != Preview.transform.position || RoadScript.lastPlacedRoad.transform.rotation != Preview.transform.rotation))
                                        {
                                            Instantiate(GameManager.instance.selectedPrefab, Preview.transform.position, Preview.transform.rotation);
                                            lastBuild = Preview.transform.position;
                                            lastRotation = GameManager.rotation;
                                        }
                                        
                                    }
                                } else
                                {
                                    if (Input.GetMouseButton(0))
                                    {
                                        
                                        // Paths and trees compare position only, so rotating in
                                        // place while held adds nothing.
                                        if ((railScript_Tycoon.lastPlacedRail == null || railScript_Tycoon.lastPlacedRail.transform.position != Preview.transform.position))
                                        {
                                            
                                            Instantiate(GameManager.instance.selectedPrefab, Preview.transform.position, Preview.transform.rotation);
                                            lastBuild = Preview.transform.position;
                                            lastRotation = GameManager.rotation;
                                        }
                                    }
                                }
                                
                                
                            }
                           
                            else if(previewManager.available && Input.GetMouseButtonDown(0))
                            {
                                // A click on the same position and orientation as the last single
                                // placement is ignored. Stations also need GameManager.money to be
                                // at least currentPrice, and placing one switches back to move
                                // mode.
                                if (lastBuild != Preview.transform.position || lastRotation != GameManager.rotation)
                                {
                                    if (!(sType == structureType.stations && GameManager.money < GameManager.instance.currentPrice))
                                    {
                                        Instantiate(GameManager.instance.selectedPrefab, Preview.transform.position, Preview.transform.rotation);
                                        lastBuild = Preview.transform.position;
                                        lastRotation = GameManager.rotation;
                                        if (sType == structureType.stations)
                                        {
                                            mod = mode.move;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The cursor is off the GUI's valid area: hide the preview once and mark
                        // it for re-showing.
                        if (!lockedPrev)
                        {
                            deactivatePreview();
                            lockedPrev = true;
                        }
                    }
                }
            }
            else
            {
                // Keys are locked, so the preview is hidden once and shown again when they unlock
                // in build mode.
                if (!lockedPrev)
                {
                    deactivatePreview();
                    lockedPrev = true;
                }
            }

            // Left-drag panning replaces any key or edge values for x and z. The sign makes the
            // camera move against the drag: dragging right (rising mousePos.x) gives a negative
            // move.x.
            if (mod==mode.move)
            {
                if (Input.GetMouseButton(0))
                {
                    if (invertMouse)
                    {
                        move.x = -(-mousePos.x + mousePosOld.x) * grabSensibility * transform.position.y;
                        move.z = -(-mousePos.y + mousePosOld.y) * grabSensibilityVert * transform.position.y;
                    }
                    else
                    {
                        move.x = (-mousePos.x + mousePosOld.x) * grabSensibility * transform.position.y;
                        move.z = (-mousePos.y + mousePosOld.y) * grabSensibilityVert * transform.position.y;
                    }
                    
                }
            }
            else if (mod == mode.destroy)
            {
                // Tree removal: a Trees-tagged hit shows the cross and price display, and holding
                // left calls Remove on its Forrest component. The terrain is then raycast again to
                // 150 units so the cross lands on the ground under the cursor, not on the tree
                // collider.
                if (removeTrees)
                {
                    RaycastHit hit;
                    Physics.Raycast(cam.ScreenPointToRay(mousePos), out hit, 100, treeRemoveMask);
                    if (hit.collider!=null)
                    {
                        if (hit.collider.CompareTag("Trees"))
                        {
                            if (Input.GetMouseButton(0))
                            {
                                Forrest temp = hit.collider.gameObject.GetComponent<Forrest>();
                                if (temp)
                                {
                                    temp.Remove();
                                }
                            }
                            if (Preview != GameManager.instance.CrossPreview)
                            {
                                deactivatePreview();
                                Preview = GameManager.instance.CrossPreview;
                                Preview.SetActive(true);
                            }
                            if (!GameManager.instance.priceDisplay.activated)
                            {
                                GameManager.instance.priceDisplay.activated = true;
                                GameManager.instance.priceDisplay.gameObject.SetActive(true);
                            }
                            Physics.Raycast(cam.ScreenPointToRay(mousePos), out hit, 150, layermaskTerrain);
                        } else
                        {
                            if (GameManager.instance.priceDisplay.activated)
                            {
                                GameManager.instance.priceDisplay.activated = false;
                                GameManager.instance.priceDisplay.gameObject.SetActive(false);
                            }
                            deactivateCross();
                        }
                        // A height of 0.1 keeps the cross marker just above the ground plane.
                        precalcPos = hit.point;
                        precalcPos.y = 0.1f;
                        Preview.transform.position = precalcPos;
                    }
                    else
                    {
                        // Nothing under the cursor: show the gray cross and hide the price
                        // display.
                        deactivateCross();
                        GameManager.instance.priceDisplay.activated = false;
                        GameManager.instance.priceDisplay.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Rail and road removal uses layers 0 and 12.
                    RaycastHit hit;
                    Physics.Raycast(cam.ScreenPointToRay(mousePos), out hit, 100, layermaskDefault);
                    
                    if (hit.collider != null)
                    {
                        
                        if (hit.collider.CompareTag("Rail"))
                        {
                            
                            
                            
                            // Rail-tagged colliders whose parent is tagged Trees get only the gray
                            // cross. Others show the cross, and holding left removes the rail
                            // through its parent railScript_Tycoon unless it is a station rail.
                            if (hit.collider.gameObject.transform.parent == null || !(hit.collider.transform.parent.CompareTag("Trees")))
                            {
                                if (Preview != GameManager.instance.CrossPreview)
                                {
                                    deactivatePreview();
                                    Preview = GameManager.instance.CrossPreview;
                                    Preview.SetActive(true);
                                }
                                Preview.transform.position = hit.point;

                                if (Input.GetMouseButton(0))
                                {
                                    railScript_Tycoon rb = hit.collider.gameObject.GetComponentInParent<railScript_Tycoon>();
                                    if (rb && !rb.stationRail)
                                    {
                                        rb.RemoveRail();
                                    }
                                }
                            } else
                            {
                                deactivateCross();
                            }
                            

                        } else if (hit.collider.gameObject.layer == 12)
                        {
                            if (Preview != GameManager.instance.CrossPreview)
                            {
                                deactivatePreview();
                                Preview = GameManager.instance.CrossPreview;
                                Preview.SetActive(true);
                            }
                            Preview.transform.position = hit.point;

                            if (Input.GetMouseButton(0))
                            {
                                RoadScript RS = hit.collider.gameObject.GetComponent<RoadScript>();
                                RS.RemoveRoad();
                            }

                        }else if (hit.collider.CompareTag("Trees"))
                        {
                            Station station = hit.collider.gameObject.GetComponent<Station>();
                            
                            Preview.transform.position = hit.point;
                            if (Preview != GameManager.instance.CrossPreview)
                            {

                                deactivatePreview();
                                Preview = GameManager.instance.CrossPreview;
                                Preview.SetActive(true);
                            }

                            if (station)
                            {
                                deactivateCross();
                            }
                            else
                            {
                                deactivateCross();
                            }
                            
                        } else
                        {
                            deactivateCross();
                        }
                    }
                    else
                    {
                        deactivateCross();
                    }
                }
                

            } 
        }
        else
        {
            // In the GUI overview only drag-panning works, and only in move mode while the data
            // display is not active.
            if (mod == mode.move && !dataDisplayLoc.isActiveAndEnabled && Input.GetMouseButton(0))
            {
                if (invertMouse)
                {
                    move.x = -(-mousePos.x + mousePosOld.x) * grabSensibility * transform.position.y;
                    move.z = -(-mousePos.y + mousePosOld.y) * grabSensibilityVert * transform.position.y;
                } else
                {
                    move.x = (-mousePos.x + mousePosOld.x) * grabSensibility * transform.position.y;
                    move.z = (-mousePos.y + mousePosOld.y) * grabSensibilityVert * transform.position.y;
                }
            }
            
        }
        // When already panning, the wheel adds to local forward before world conversion, and y is
        // then zeroed, so the camera moves only horizontally. fastMove multiplies the whole vector
        // by 5. In build mode the wheel is left to piece rotation.
        if (move.z != 0 || move.x != 0)
        {
            if (mod != mode.build)
            {
                move.z += Input.GetKey(fastMove) ? Input.mouseScrollDelta.y * ScrollSensibility * 5 : Input.mouseScrollDelta.y * ScrollSensibility; ;
            }
            move = transform.TransformVector(move);
            move.y = 0;
            if (Input.GetKey(fastMove))
            {
                move *= 5;
            }
        } else
        {
            // Wheel with no other movement moves along the full view direction, height included:
            // at 45 degree pitch one unit at 0.25 lowers the camera by about 0.18 and moves it
            // about 0.18 forward.
            if (mod != mode.build)
            {
                if (Input.mouseScrollDelta.y != 0)
                {
                    move += transform.TransformVector(Input.GetKey(fastMove) ? Input.mouseScrollDelta.y * ScrollSensibility * new Vector3(0, 0, 5) : Input.mouseScrollDelta.y * ScrollSensibility * Vector3.forward);
                }
            }
        }
        // Alt sets an upward step and Ctrl a downward one; Ctrl wins if both are held because it
        // is assigned last.
        if (Input.GetKey(upMove))
        {
            move.y = MoveSensibility;
        }
        if (Input.GetKey(downMove))
        {
            move.y = -MoveSensibility;
        }

        // Adds the followed target's movement since last frame, then stores its new position.
        if (followThis != null)
        {
            move += followThis.position - lastVector;
            lastVector = followThis.position;
        }

        // x and z are kept within ±200, and height within 0.605 to maxHeight.
        transform.position = new Vector3(Mathf.Clamp(transform.position.x + move.x, -200, 200),
                                         Mathf.Clamp(transform.position.y + move.y, 0.605f, maxHeight),
                                         Mathf.Clamp(transform.position.z + move.z, -200, 200));
        // Stored only after every delta has been read, so next frame's deltas span exactly one
        // frame.
        mousePosOld = mousePos;

        // Escape returns the GUI to its main view unless it is already in overview.
        if (Input.GetKeyDown(menuButton))
        {
            if (GUI_Tycoon.instance.currentMode != GUI_Tycoon.mode.overview)
            {
                GUI_Tycoon.instance.backToMainUNI();
            }
        }
    }
    /// <summary>
    /// Swaps the preview for the gray cross (hiding the old preview and the price display) and puts
    /// it on the terrain under the cursor, 0.07 units below the hit.
    /// </summary>
    private void deactivateCross()
    {
        if (Preview != GameManager.instance.CrossPreviewGray)
        {
            deactivatePreview();
            Preview = GameManager.instance.CrossPreviewGray;
            Preview.SetActive(true);
        }
        RaycastHit hit;
        if(Physics.Raycast(cam.ScreenPointToRay(mousePos), out hit, 100, layermaskTerrain))
        {
            Preview.transform.position = hit.point - Vector3.up * 0.07f;
        }
    }
    /// <summary>
    /// Checks for a missing preview; also hides the price display.
    /// </summary>
    public void deactivatePreview()
    {
        if (Preview)
        {
            Preview.SetActive(false);
            GameManager.instance.priceDisplay.activated = false;
            GameManager.instance.priceDisplay.gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// Expects Preview to be assigned; also shows the price display.
    /// </summary>
    public void activatePreview()
    {
        Preview.SetActive(true);
        GameManager.instance.priceDisplay.activated = true;
        GameManager.instance.priceDisplay.gameObject.SetActive(true);
    }
    /// <summary>
    /// Same effect as setOverviewMode.
    /// </summary>
    public void setOverview()
    {
        mod = mode.move;
    }

    /// <summary>
    /// Static scratch vector for placing the tree-removal cross.
    /// </summary>
    private static Vector3 precalcPos;
}
