/*
 * Drives the detail panel for one selected plane. Start wires every button once, activateIt fills
 * the panel from activePlane, and checkUpdate afterwards redraws only the target, pending-target
 * and direction widgets whose values differ from its caches. A destination is picked from a paged
 * city list built by updateCitiesData, whose button slots map back to airports through
 * citiesDisplayed. The chosen airport is written to the plane and to its partner five slots later
 * in the home airport's planes array. Upgrade and recycle hide mainButtons while their own
 * sub-panels are open, and deactivate hides the panel and clears the shared
 * GUI_Tycoon.openedCitySelection flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlaneCanvas : MonoBehaviour {
    public AirPlane activePlane;
    public Image displayBus;
    public Image background;
    public bool hardActive;
    public bool activated;
    public Button close;


    public bool visible;
    public Image singlePixel;
    public Button targetCity;
    public Text targetCityText;
    public Button homeStation;
    public Text homeStationText;
    public Button startStop;
    public Transform direction;

    public Button[] selectCityButtons;
    public Text[] selectCitiesNames;
    public GameObject selectCitiesBackground;
    public Button closeSelection;
    public Button showNextCities;
    public Button showPreviousCities;
    /// <summary>
    /// Airport shown on each selection button, by slot; a button click reads its slot here, so this
    /// must match whatever updateCitiesData last drew.
    /// </summary>
    public AirPort[] citiesDisplayed;
    /// <summary>
    /// Index into AirPort.allPorts where the current city page begins; it moves in steps of
    /// selectCityButtons.Length and activateIt resets it to 0.
    /// </summary>
    int startSelectionIndex;
    public Text noMoreCities;
    public Image[] passangers;
    public Text[] passangerTexts;
    public GameObject mainButtons;
    public GameObject upgradeButtons;
    public Button upgrade;
    public Button back2;
    public Button upgrade1, recycle;
    public GameObject recycleBus;
    public Button recycleConfirm, recycleBack;

    void Start() {
        // Sized to one entry per selection button before any click or updateCitiesData call, since
        // both index it by button slot.
        citiesDisplayed = new AirPort[selectCityButtons.Length];
        recycle.onClick.AddListener(() => {
            recycleBus.SetActive(true);
            mainButtons.SetActive(false);
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });
        recycleBack.onClick.AddListener(() => {
            recycleBus.SetActive(false);
            mainButtons.SetActive(true);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });
        recycleConfirm.onClick.AddListener(() => {
            // The plane is scrapped first, then deactivate closes the panel and ends the camera
            // follow.
            activePlane.scrap();
            deactivate();
        });
        upgrade.onClick.AddListener(() => {
            mainButtons.SetActive(false);
            upgradeButtons.SetActive(true);
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });
        upgrade1.onClick.AddListener(() => {
            // When money is short nothing happens and the upgrade sub-panel stays open. On success
            // the plane is upgraded, the price is paid and logged as a purchase, and the icon is
            // reread from activePlane.icon.
            if (GameManager.money >= GameManager.instance.priceOfUpgradeToAeroplaneAdvanced) {
                activePlane.upgrade();
                GUI_Tycoon.instance.pay(GameManager.instance.priceOfUpgradeToAeroplaneAdvanced);
                DataStorage.instance.addPayment(DataStorage.kindOfPayment.purchase, GameManager.instance.priceOfUpgradeToAeroplaneAdvanced, DataStorage.kindOfSource.other, 0);
                mainButtons.SetActive(true);
                upgradeButtons.SetActive(false);
                displayBus.sprite = activePlane.icon;
                GUI_Tycoon.instance.tooltipGO.SetActive(false);
            }
        });
        back2.onClick.AddListener(() => {
            mainButtons.SetActive(true);
            upgradeButtons.SetActive(false);
            GUI_Tycoon.instance.tooltipGO.SetActive(false);
        });

        close.onClick.AddListener(() => {
            deactivate();
        });

        showNextCities.onClick.AddListener(() => {
            // No bounds are checked here; updateCitiesData hides previous on the first page and
            // hides next when no further page exists. With 4 buttons the start moves 0, 4, 8 and
            // back.
            startSelectionIndex += selectCityButtons.Length;
            updateCitiesData();
        });
        showPreviousCities.onClick.AddListener(() => {
            startSelectionIndex -= selectCityButtons.Length;
            updateCitiesData();
        });

        targetCity.onClick.AddListener(() => {
            selectCitiesBackground.SetActive(true);
            // The list is redrawn from the current startSelectionIndex, which activateIt has reset
            // to 0.
            updateCitiesData();
            GUI_Tycoon.openedCitySelection = true;
        });
        closeSelection.onClick.AddListener(() => {
            selectCitiesBackground.SetActive(false);
            GUI_Tycoon.openedCitySelection = false;
        });
        for (int i = 0; i < selectCityButtons.Length; i++) {
            // Copies i so each listener keeps its own slot; a lambda capturing the loop variable i
            // would see its final value.
            int index = i;
            selectCityButtons[i].onClick.AddListener(() => {
                // ap is whatever updateCitiesData last placed in this slot.
                AirPort ap = citiesDisplayed[index];
                // Slots below 5 are taken as the primary plane of a pair; for any other slot the
                // primary 5 below is used. The partner at indexInAirport + 5 is updated further
                // down.
                AirPlane plane = activePlane.indexInAirport < 5 ? activePlane : activePlane.homeAirport.planes[activePlane.indexInAirport - 5];
                // With no target yet, ap becomes the target directly; the home and target cities
                // both record the plane and add each other's city type.
                if (plane.targetAirport == null) {
                    plane.targetAirport = ap;
                    plane.homeAirport.city.planesOverThisCity.Add(plane);
                    ap.city.planesOverThisCity.Add(plane);
                    ap.city.addIntermediateCity(plane.homeAirport.city.typeOfCity);
                    plane.homeAirport.city.addIntermediateCity(ap.city.typeOfCity);
                } else {
                    // Reachable only while a newTarget is pending, because updateCitiesData leaves
                    // out newTarget (or targetAirport when none) from the list. Clicking the
                    // original target then drops the pending city's registration and clears
                    // newTarget.
                    if (ap == plane.targetAirport) {
                        plane.newTarget.city.planesOverThisCity.Remove(plane);
                        plane.newTarget.city.recalculateIntermediateCities();
                        plane.newTarget = null;
                    } else {
                        // Otherwise ap becomes the pending newTarget. The city the plane was last
                        // registered over (the pending target if any, else the current target)
                        // drops the plane and recomputes its intermediate cities.
                        if (plane.newTarget) {
                            plane.newTarget.city.planesOverThisCity.Remove(plane);
                            plane.newTarget.city.recalculateIntermediateCities();
                        } else {
                            plane.targetAirport.city.planesOverThisCity.Remove(plane);
                            plane.targetAirport.city.recalculateIntermediateCities();
                        }
                        plane.newTarget = ap;
                    }
                    // In both cases ap's city records the plane and the home city type, then
                    // recalculates its intermediate cities.
                    ap.city.planesOverThisCity.Add(plane);
                    ap.city.addIntermediateCity(plane.homeAirport.city.typeOfCity);
                    ap.city.recalculateIntermediateCities();
                }
                if (plane.homeAirport.waitingList.Count > 0) {
                    if (plane.homeAirport.level != 3) {
                        for (int l = 0; l < plane.homeAirport.level; l++) {
                            if (plane.homeAirport.linesOccupied[l] == null) {
                                plane.homeAirport.releasePlane(l);
                            }
                        }
                    } else {
                        if (plane.homeAirport.linesOccupied[1] == null) {
                            plane.homeAirport.releasePlane(1);
                        }
                    }
                }
                // The schedule starts only on the first assignment; hasFlightShedule stops later
                // clicks from calling TakeOffFirst again.
                if (!plane.hasFlightShedule) {
                    plane.hasFlightShedule = true;
                    plane.TakeOffFirst();
                    plane.prepareToFlight(true);
                }
                // Redraws so the picked airport drops out of the list and a replaced destination
                // reappears.
                updateCitiesData();

                // The partner five slots up gets the same target or pending target, but no city
                // registrations; it starts with rollOffWithDelay if it has no schedule yet.
                int otherIndex = plane.indexInAirport + 5;
                if (plane.homeAirport.planes[otherIndex] != null) {
                    if (plane.homeAirport.planes[otherIndex].targetAirport == null) {
                        plane.homeAirport.planes[otherIndex].targetAirport = ap;
                    } else {
                        if (ap == plane.homeAirport.planes[otherIndex].targetAirport) {
                            plane.homeAirport.planes[otherIndex].newTarget = null;
                        } else {
                            plane.homeAirport.planes[otherIndex].newTarget = ap;
                        }
                    }
                    if (!plane.homeAirport.planes[otherIndex].hasFlightShedule) {
                        plane.homeAirport.planes[otherIndex].rollOffWithDelay();
                    }
                }
            });
        }
    }
    /// <summary>
    /// Fills the selection buttons from AirPort.allPorts starting at startSelectionIndex, skipping
    /// the home airport and the current destination, until every button is used or the ports run
    /// out.
    /// </summary>
    public void updateCitiesData() {
        // Count of ports from the current page start, less one when the target lies among them,
        // used only to decide whether a next page exists. The home airport is not subtracted, so
        // next may show over a page that turns out empty; the "no more cities" text then appears.
        int end = AirPort.allPorts.Count - startSelectionIndex;
        AirPort targetAP = activePlane.newTarget ? activePlane.newTarget : activePlane.targetAirport;
        if (AirPort.allPorts.IndexOf(targetAP) >= startSelectionIndex) end--;
        int index = 0;
        // Example with 3 buttons, start 0 and ports [H, A, T, B, C]: home H and target T are
        // skipped, so A, B and C fill slots 0 to 2 and the loop breaks.
        for (int i = startSelectionIndex; i < AirPort.allPorts.Count; i++) {
            if (AirPort.allPorts[i] != activePlane.homeAirport && AirPort.allPorts[i] != targetAP) {
                CityScript targetCity = AirPort.allPorts[i].city;
                // Colour, and material when useGreenTerrain is 2 or more, are looked up by the
                // city's type cast to int.
                selectCityButtons[index].image.color = GameManager.instance.ColorsOfCities[(int)targetCity.typeOfCity];
                if (terrainColorisator.useGreenTerrain >= 2) selectCityButtons[index].image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)targetCity.typeOfCity];
                selectCityButtons[index].gameObject.SetActive(true);
                selectCitiesNames[index].text = targetCity.name;

                citiesDisplayed[index] = AirPort.allPorts[i];
                index++;
                if (index == selectCityButtons.Length) break;
            }
        }
        // Shown only when no slot was filled on this page.
        noMoreCities.gameObject.SetActive(index == 0);
        for (int i = index; i < selectCityButtons.Length; i++) {
            selectCityButtons[i].gameObject.SetActive(false);
        }
        // Previous shows on any page after the first. Next shows only when end exceeds one page:
        // with 4 buttons, 9 ports and start 0, end is 9 (8 if the target lies ahead), so next
        // shows.
        showPreviousCities.gameObject.SetActive(startSelectionIndex == 0 ? false : true);
        showNextCities.gameObject.SetActive(end > selectCityButtons.Length);

    }
    /// <summary>
    /// Builds colour and count entries for the plane's passengers, sorts them by count in
    /// descending order, and shows at most six.
    /// </summary>
    public void updatePassangerDetails() {
        List<GUI_Tycoon.passangerData> pass = new List<GUI_Tycoon.passangerData>();
        // Direct passengers count toward the home city when heading home, else toward the target
        // city; with no target they are not listed.
        if (activePlane.passangersOnBoard > 0) {
            if (activePlane.targetIsHome) {
                pass.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[(int)activePlane.homeAirport.city.typeOfCity], activePlane.passangersOnBoard, (int)activePlane.homeAirport.city.typeOfCity));
            } else {
                if (activePlane.targetAirport) {
                    pass.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[(int)activePlane.targetAirport.city.typeOfCity], activePlane.passangersOnBoard, (int)activePlane.targetAirport.city.typeOfCity));
                }
            }
        }
        // Indirect passengers add one entry per city type 0 to 6 whose count in passangersSorted
        // is not zero.
        if (activePlane.hasIndirectPassangers) {
            for (int i = 0; i < 7; i++) {
                if (activePlane.passangersSorted[i] != 0) {
                    pass.Add(new GUI_Tycoon.passangerData(GameManager.instance.ColorsOfCities[i], activePlane.passangersSorted[i], i));
                }
            }
        }
        // Bubble sort by value in descending order, repeated until a pass makes no swap; equal
        // counts keep their order. Values 2, 5, 3 become 5, 3, 2 in one swapping pass plus one
        // checking pass.
        if (pass.Count > 1) {
            bool repeat = true;
            while (repeat) {
                repeat = false;
                for (int i = 0; i < pass.Count - 1; i++) {
                    if (pass[i].value < pass[i + 1].value) {
                        GUI_Tycoon.passangerData holder = pass[i];
                        pass[i] = pass[i + 1];
                        pass[i + 1] = holder;
                        repeat = true;
                    }
                }
            }
        }

        // passangers and passangerTexts must hold at least six entries; entries past the sixth are
        // not shown and unused slots are hidden.
        for (int i = 0; i < 6; i++) {
            if (i < pass.Count) {
                passangers[i].gameObject.SetActive(true);
                passangers[i].color = pass[i].color;
                if (terrainColorisator.useGreenTerrain >= 2) passangers[i].sprite = GUI_Tycoon.instance.colorBlindPass[pass[i].index];
                passangerTexts[i].text = pass[i].value.ToString();
            } else {
                passangers[i].gameObject.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Clears activated and hardActive so the next activateIt call rebuilds the panel fully, and
    /// ends the camera follow through unsetFollow.
    /// </summary>
    public void deactivate() {
        GUI_Tycoon.instance.tooltipGO.SetActive(false);
        activated = false;
        gameObject.SetActive(false);
        hardActive = false;
        GUI_Tycoon.openedCitySelection = false;
        MyMovementTycoon.builderInstance.unsetFollow();
    }
    public void activateIt() {
        // Skips the rebuild only when the panel is active, hardActive is set and the same plane is
        // shown; otherwise every widget is redrawn and the caches that checkUpdate compares
        // against are seeded.
        if (activated && hardActive && lastPlane == activePlane) return;
        lastPlane = activePlane;
        displayBus.sprite = activePlane.icon;
        selectCitiesBackground.SetActive(false);
        updatePassangerDetails();
        activated = true;
        mainButtons.SetActive(true);
        upgradeButtons.SetActive(false);
        // Upgrade is offered only for planes that are not yet advanced.
        upgrade.gameObject.SetActive(!activePlane.advancedPlane);

        recycleBus.SetActive(false);

        homeStation.image.color = GameManager.instance.ColorsOfCities[(int)activePlane.homeAirport.city.typeOfCity];
        if (terrainColorisator.useGreenTerrain >= 2) homeStation.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.homeAirport.city.typeOfCity];
        homeStationText.text = activePlane.homeAirport.city.name;

        if (activePlane.targetAirport == null) {
            direction.gameObject.SetActive(false);
            targetCity.image.color = Color.white;
            targetCityText.text = "Add destination";
            lastHomeTarget = activePlane.targetIsHome;
            targetCityCache = null;
            if (terrainColorisator.useGreenTerrain >= 2) targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
        } else {
            direction.gameObject.SetActive(true);
            // The direction arrow is mirrored on x: positive scale when heading home, negative
            // when outbound.
            direction.localScale = activePlane.targetIsHome ? new Vector3(.3f, .3f, .3f) : new Vector3(-.3f, .3f, .3f);
            targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activePlane.targetAirport.city.typeOfCity];
            targetCityText.text = activePlane.targetAirport.city.name;
            // Seeding these caches lets checkUpdate skip redraws until the plane's state changes.
            lastHomeTarget = activePlane.targetIsHome;
            targetCityCache = activePlane.targetAirport;
            if (terrainColorisator.useGreenTerrain >= 2) targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.targetAirport.city.typeOfCity];
        }

        if (activePlane.newTarget == null) {
            newTargetButton.gameObject.SetActive(false);
            newTargetCache = null;
        } else {
            newTargetCache = activePlane.newTarget;
            newTargetButton.gameObject.SetActive(true);
            newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activePlane.newTarget.city.typeOfCity];
            newTargetText.text = activePlane.newTarget.city.name;
            if (terrainColorisator.useGreenTerrain >= 2) newTargetButton.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.newTarget.city.typeOfCity];
        }

        // Each activation starts the city list on its first page.
        startSelectionIndex = 0;
        GUI_Tycoon.openedCitySelection = false;
    }
    /// <summary>
    /// Last drawn state; checkUpdate redraws a widget only when the plane's value differs from
    /// these.
    /// </summary>
    bool lastHomeTarget;
    AirPort targetCityCache, newTargetCache;
    public Image newTargetButton;
    public Text newTargetText;
    /// <summary>
    /// Plane last drawn by activateIt, compared in its early return.
    /// </summary>
    public AirPlane lastPlane;
    /// <summary>
    /// Compares direction, target and pending target with the caches and redraws only what changed;
    /// passengers and the home city are left untouched.
    /// </summary>
    public void checkUpdate() {
        if (activePlane.targetIsHome != lastHomeTarget) {
            lastHomeTarget = activePlane.targetIsHome;
            direction.localScale = activePlane.targetIsHome ? new Vector3(.3f, .3f, .3f) : new Vector3(-.3f, .3f, .3f);
        }
        if (targetCityCache != activePlane.targetAirport) {
            targetCityCache = activePlane.targetAirport;
            if (activePlane.targetAirport == null) {
                direction.gameObject.SetActive(false);
                targetCity.image.color = Color.white;
                targetCityText.text = "Add destination";
                if (terrainColorisator.useGreenTerrain >= 2) targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[0];
            } else {
                direction.gameObject.SetActive(true);
                targetCity.image.color = GameManager.instance.ColorsOfCities[(int)activePlane.targetAirport.city.typeOfCity];
                targetCityText.text = activePlane.targetAirport.city.name;
                if (terrainColorisator.useGreenTerrain >= 2) targetCity.image.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.targetAirport.city.typeOfCity];
            }
        }
        if (newTargetCache != activePlane.newTarget) {
            if (activePlane.newTarget == null) {
                newTargetButton.gameObject.SetActive(false);
                newTargetCache = null;
            } else {
                newTargetCache = activePlane.newTarget;
                newTargetButton.gameObject.SetActive(true);
                newTargetButton.color = GameManager.instance.ColorsOfCities[(int)activePlane.newTarget.city.typeOfCity];
                newTargetText.text = activePlane.newTarget.city.name;
                if (terrainColorisator.useGreenTerrain >= 2) newTargetButton.material = GUI_Tycoon.instance.backgroundBlindPass[(int)activePlane.newTarget.city.typeOfCity];
            }
        }
    }
}
