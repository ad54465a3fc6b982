/*
 * Keeps a rolling, timestamped log of money movements and resource amounts, and sums it into
 * time-windowed totals for display. Callers add entries through addPayment, which routes each
 * amount by kindOfPayment to one of five queues, or through addResources. Each add first drops
 * entries from the front of the target queue that are older than the retention window; this works
 * because entries are enqueued in time order. outputData and outputDataCharts do all their summing
 * in their constructors, reading the queues through the static instance, which is set only once
 * Start has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DataStorage : MonoBehaviour {

    /// <summary>
    /// Set in Start to the DataStorage that started last. The nested output classes read every
    /// queue through it, so constructing them before then fails on a null reference.
    /// </summary>
    public static DataStorage instance;

    /// <summary>
    /// Fare income entries with their vehicle kind and passenger count. The constructor argument on
    /// this and the other queues is only an initial capacity, and the queues still grow past it.
    /// </summary>
    public Queue<timedIntPassengers> moneyFares = new Queue<timedIntPassengers>(512);

    public Queue<timedIntegerPure> moneyRewards = new Queue<timedIntegerPure>(128);

    /// <summary>
    /// Run costs tagged by vehicle kind, so outputDataCharts can split them into bus, plane and
    /// train.
    /// </summary>
    public Queue<timedInteger> runCosts = new Queue<timedInteger>(1024);

    public Queue<timedIntegerPure> purchases = new Queue<timedIntegerPure>(256);

    public Queue<timedIntegerPure> fees = new Queue<timedIntegerPure>(1024);

    /// <summary>
    /// Resource amounts, kept by addResources only for the last currentTime seconds rather than the
    /// longer window used for payments.
    /// </summary>
    public Queue<timedIntegerPure> resources = new Queue<timedIntegerPure>(512);

    /// <summary>
    /// Length in seconds of one reporting window. outputData splits entries into the windows 0–300,
    /// 300–600 and 600–900 seconds ago, and preprevTime, three windows long, is the age past which
    /// addPayment drops entries.
    /// </summary>
    public const int currentTime = 300;
    public const float preprevTime = 900;

    /// <summary>
    /// An amount stamped with game time floored to whole seconds at construction; for example,
    /// Time.time 125.9 gives time 125.
    /// </summary>
    public class timedIntegerPure {
        public int value;
        public int time;

        public timedIntegerPure(int v) {
            value = v;
            time = Mathf.FloorToInt(Time.time);
        }
    }
    /// <summary>
    /// Same stamping as timedIntegerPure, plus the vehicle kind the amount belongs to.
    /// </summary>
    public class timedInteger {
        public int value;
        public int time;
        public kindOfSource source;

        public timedInteger(int v, kindOfSource s) {
            value = v;
            source = s;
            time = Mathf.FloorToInt(Time.time);
        }
    }
    /// <summary>
    /// Like timedInteger, with a passenger count that feeds the per-vehicle passenger totals in
    /// outputDataCharts.
    /// </summary>
    public class timedIntPassengers {
        public int value;
        public int time;
        public kindOfSource source;
        public int passengers;

        public timedIntPassengers(int v, kindOfSource s, int pas) {
            value = v;
            source = s;
            time = Mathf.FloorToInt(Time.time);
            passengers = pas;
        }
    }

    public class outputData {
        public int faresCurrent;
        public int faresprev;
        public int farespreprev;

        public int rewardsCurrent;
        public int rewardsprev;
        public int rewardspreprev;

        public int runsCurrent;
        public int runsprev;
        public int runspreprev;

        public int purchasesCurrent;
        public int purchasesprev;
        public int purchasespreprev;

        public int feesCurrent;
        public int feesprev;
        public int feespreprev;

        public outputData() {

            // Window boundaries counted back from now. With Time.time 1000.7, currentCap is 700,
            // prevCap 400 and prevPrevCap 100. Because every test is strictly greater, an entry at
            // 701 counts as current, 700 as prev and 400 as preprev, and 100 or earlier is
            // ignored.
            int currentCap = Mathf.FloorToInt(Time.time - currentTime);
            int prevCap = currentCap - currentTime;
            int prevPrevCap = prevCap - currentTime;

            faresCurrent = 0;
            faresprev = 0;
            farespreprev = 0;

            rewardsCurrent = 0;
            rewardsprev = 0;
            rewardspreprev = 0;

            runsCurrent = 0;
            runsprev = 0;
            runspreprev = 0;

            purchasesCurrent = 0;
            purchasesprev = 0;
            purchasespreprev = 0;

            feesCurrent = 0;
            feesprev = 0;
            feespreprev = 0;

            // Each loop tests the oldest boundary first and narrows down from there; fares and
            // rewards are added as stored.
            foreach (var value in instance.moneyFares) {
                if (value.time > prevPrevCap) {
                    if (value.time > prevCap) {
                        if (value.time > currentCap) {
                            faresCurrent += value.value;
                        } else {
                            faresprev += value.value;
                        }
                    } else {
                        farespreprev += value.value;
                    }
                }
            }

            foreach (var value in instance.moneyRewards) {
                if (value.time > prevPrevCap) {
                    if (value.time > prevCap) {
                        if (value.time > currentCap) {
                            rewardsCurrent += value.value;
                        } else {
                            rewardsprev += value.value;
                        }
                    } else {
                        rewardspreprev += value.value;
                    }
                }
            }

            // Run costs, purchases and fees are subtracted, so their totals carry the opposite
            // sign of the stored amounts.
            foreach (var value in instance.runCosts) {
                if (value.time > prevPrevCap) {
                    if (value.time > prevCap) {
                        if (value.time > currentCap) {
                            runsCurrent -= value.value;
                        } else {
                            runsprev -= value.value;
                        }
                    } else {
                        runspreprev -= value.value;
                    }
                }
            }

            foreach (var value in instance.purchases) {
                if (value.time > prevPrevCap) {
                    if (value.time > prevCap) {
                        if (value.time > currentCap) {
                            purchasesCurrent -= value.value;
                        } else {
                            purchasesprev -= value.value;
                        }
                    } else {
                        purchasespreprev -= value.value;
                    }
                }
            }

            foreach (var value in instance.fees) {
                if (value.time > prevPrevCap) {
                    if (value.time > prevCap) {
                        if (value.time > currentCap) {
                            feesCurrent -= value.value;
                        } else {
                            feesprev -= value.value;
                        }
                    } else {
                        feespreprev -= value.value;
                    }
                }
            }
        }
    }

    public class outputDataCharts {
        public int runsBus;
        public int runsPlane;
        public int runsTrain;
        public int incomeBus;
        public int incomePlane;
        public int incomeTrain;
        public int passengersBus;
        public int passengersPlane;
        public int passengersTrain;
        public int resources;
        public outputDataCharts() {
            // Only the latest window counts here. Entries tagged other match no case and are
            // skipped, so these per-vehicle sums can differ from the matching outputData totals.
            int currentCap = Mathf.FloorToInt(Time.time - currentTime);
            runsBus = 0;
            runsPlane = 0;
            runsTrain = 0;
            incomeBus = 0;
            incomePlane = 0;
            incomeTrain = 0;
            passengersBus = 0;
            passengersPlane = 0;
            passengersTrain = 0;
            resources = 0;
            // Run costs are negated, as in outputData.
            foreach (var value in instance.runCosts) {
                if (value.time > currentCap) {
                    switch (value.source) {
                        case kindOfSource.bus:
                            runsBus -= value.value;
                            break;
                        case kindOfSource.plane:
                            runsPlane -= value.value;
                            break;
                        case kindOfSource.train:
                            runsTrain -= value.value;
                            break;
                    }
                }
            }
            foreach (var value in instance.moneyFares) {
                if (value.time > currentCap) {
                    switch (value.source) {
                        case kindOfSource.bus:
                            incomeBus += value.value;
                            passengersBus += value.passengers;
                            break;
                        case kindOfSource.plane:
                            incomePlane += value.value;
                            passengersPlane += value.passengers;
                            break;
                        case kindOfSource.train:
                            incomeTrain += value.value;
                            passengersTrain += value.passengers;
                            break;
                    }
                }
            }
            // Resources carry no source tag, so every entry in the window goes into one total.
            foreach (var value in instance.resources) {
                if (value.time > currentCap) {
                    resources += value.value;
                }
            }
        }
    }

    /// <summary>
    /// Selects which queue addPayment writes to.
    /// </summary>
    public enum kindOfPayment {
        fare,
        reward,
        run,
        purchase,
        fee
    }

    /// <summary>
    /// Vehicle kind attached to runs and fares. other is the default in addPayment and is not
    /// broken out in outputDataCharts.
    /// </summary>
    public enum kindOfSource {
        bus,
        plane,
        train,
        other
    }

    /// <summary>
    /// Drops expired entries from the front before enqueueing. At Time.time 500.2, an entry stamped
    /// 200 is dropped and one stamped 201 is kept.
    /// </summary>
    public void addResources(int val) {
        if (resources.Count > 0) {
            while (resources.Count > 0 && resources.Peek().time < Time.time - currentTime) {
                resources.Dequeue();
            }
        }
        resources.Enqueue(new timedIntegerPure(val));
    }

    /// <summary>
    /// Routes money by payment kind. sourceKind is stored only for runs and fares, and passengers
    /// only for fares. Each branch prunes entries older than preprevTime seconds from its own
    /// queue, stopping at the first entry that is young enough, then enqueues a new entry stamped
    /// with the current second. Pruning happens only on add, so a queue that receives nothing keeps
    /// its old entries, and the output classes skip those by time.
    /// </summary>
    public void addPayment(kindOfPayment source, int money, kindOfSource sourceKind = kindOfSource.other, int passengers = 0) {
        switch (source) {
            case kindOfPayment.purchase:
                while (purchases.Count > 0 && purchases.Peek().time < Time.time - preprevTime) {
                    purchases.Dequeue();
                }
                purchases.Enqueue(new timedIntegerPure(money));
                break;
            case kindOfPayment.run:
                while (runCosts.Count > 0 && runCosts.Peek().time < Time.time - preprevTime) {
                    runCosts.Dequeue();
                }
                runCosts.Enqueue(new timedInteger(money, sourceKind));
                break;
            case kindOfPayment.fare:
                while (moneyFares.Count > 0 && moneyFares.Peek().time < Time.time - preprevTime) {
                    moneyFares.Dequeue();
                }
                moneyFares.Enqueue(new timedIntPassengers(money, sourceKind, passengers));
                break;
            case kindOfPayment.fee:
                while (fees.Count > 0 && fees.Peek().time < Time.time - preprevTime) {
                    fees.Dequeue();
                }
                fees.Enqueue(new timedIntegerPure(money));
                break;
            case kindOfPayment.reward:
                while (moneyRewards.Count > 0 && moneyRewards.Peek().time < Time.time - preprevTime) {
                    moneyRewards.Dequeue();
                }
                moneyRewards.Enqueue(new timedIntegerPure(money));
                break;
        }
    }

    /// <summary>
    /// Registers this component as the instance the output classes read; until this runs, instance
    /// stays null.
    /// </summary>
    private void Start() {
        instance = this;
    }
}
