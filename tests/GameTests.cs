/*
 * Drives a running game through the host and checks the state it leaves behind. Play starts the
 * host, clicks the difficulty button until the wanted level is set, starts a new game and closes
 * the first announcement. Each test then calls game objects directly or through host actions. It
 * reads GameManager's statics, DataStorage's logs or the text of a dump. Money and difficulty are
 * statics, read and set here directly; the assembly runs one test at a time, so no other test
 * touches them meanwhile.
 */
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

// The running game: money, city growth, the next city, warehouses and factories, achievements, music.
public class GameTests : HostRun
{
    // From the menu into a new game on that difficulty; the hometown's first building makes it level 2,
    // whose factory announcement the player closes.
    GameManager Play(GameManager.Difficulty difficulty)
    {
        // Start runs with no actions here; the loop after it clicks the difficulty button until it
        // lands on the wanted level, which a three-step cycle reaches within two clicks.
        Start();
        while (GameManager.difficulty != difficulty) Run("click:Menu.Difficulty");
        Run("click:Menu.NewGame", "click:Menu.play", "frames:2", "click:GUI_Tycoon.newCityClose");
        return GameManager.instance;
    }

    [Fact]
    public void PayAndEarnChangeTheMoneyAndItsLabel()
    {
        Play(GameManager.Difficulty.easy);
        int before = GameManager.money;
        // Paying 150 and then earning 40 is a net change of -110: from easy's 1200 the total is
        // 1090, and the label reads "$ 1090".
        GUI_Tycoon.instance.pay(150);
        GUI_Tycoon.instance.earnMoney(40);
        Assert.Equal(before - 110, GameManager.money);
        // The dump lists each shown label as name, colon and text, so the money label must already
        // show the new total after the two calls.
        Assert.Contains("GUI_Tycoon.Money: $ " + (before - 110), Run("dump"));
    }

    [Fact]
    public void PaymentsAreLoggedByKindAndSourceAndOldOnesDropped()
    {
        Play(GameManager.Difficulty.easy);
        DataStorage log = DataStorage.instance;
        // A fare carries its source and its passenger count; the fee below takes neither.
        log.addPayment(DataStorage.kindOfPayment.fare, 20, DataStorage.kindOfSource.bus, 10);
        log.addPayment(DataStorage.kindOfPayment.fee, 3);
        DataStorage.timedIntPassengers fare = log.moneyFares.Last();
        Assert.Equal((20, DataStorage.kindOfSource.bus, 10), (fare.value, fare.source, fare.passengers));
        // The game's start logged two rewards, 1000 and 200, and nothing here adds to them.
        Assert.Equal(new[] { 1000, 200 }, log.moneyRewards.Select(r => r.value));
        // A fee logged more than 900 s ago is dropped when the next fee comes; the rewards keep theirs.
        log.fees.Peek().time -= 901;
        // Adding this fee drops the aged one, which leaves only the 5.
        log.addPayment(DataStorage.kindOfPayment.fee, 5);
        Assert.Equal(new[] { 5 }, log.fees.Select(f => f.value));
        // A fresh outputData sums the current fees as a loss, so the lone fee of 5 reads -5.
        Assert.Equal(-5, new DataStorage.outputData().feesCurrent);
    }

    [Fact]
    public void HometownGrowsLevelsUpAndRiotsPastCapacity()
    {
        GameManager gm = Play(GameManager.Difficulty.easy);
        CityScript home = gm.basicTownHall;
        // On easy the hometown stands at level 2 and the player holds 1200 when Play hands the
        // game over.
        Assert.Equal((2, 1200), (home.level, GameManager.money));
        Assert.True(home.fac && home.cityWareHouse);
        float waiting = home.passangers, rating = home.currentRatingBilancy;
        int people = home.population;
        // 300 frames of growth raise the waiting passengers, the rating and the population
        // together, and at least one quarter gets a live building.
        Run("frames:300");
        Assert.True(home.passangers > waiting && home.currentRatingBilancy > rating && home.population > people);
        Assert.Contains(home.quarters, q => q.buildingScripts.Any(b => b));

        // Deliveries raise the rating past level 3's threshold: 500 and a special locomotive.
        home.addRating(CityScript.ratingToLevelUp3);
        // Sixty frames let the level-up run: 1200 plus 500 gives 1700, and one special locomotive
        // is left to buy.
        Run("frames:60");
        Assert.Equal((3, 1700, 1), (home.level, GameManager.money, gm.SuperMachinesLeft));
        Assert.Contains("GUI_Tycoon.announcementText: " + TextHolder.instance.megaCityContract, Run("dump"));

        // Passengers brought back past its capacity: the riot warning, and the rating falls.
        Run("click:GUI_Tycoon.newCityClose");
        // The passengers returned are the town's capacity plus 100, so it holds more than it can
        // take.
        home.returnPassangersAll(new[] { 0, 0, 0, 0, 0, 0, 0 }, (int)home.passangersapacity + 100);
        rating = home.currentRatingBilancy;
        Run("frames:60");
        Assert.Contains(home, WarningMaker.instance.riotingCities);
        // The newest active warning sits just below lastactiveInedex, so that slot must hold the
        // riot.
        Assert.Equal(WarningMaker.warnings.riot, WarningMaker.instance.remapedIndexes[WarningMaker.instance.lastactiveInedex - 1]);
        Assert.True(home.currentRatingBilancy < rating);
        // Engine.Exceptions gathers what the frames threw; an empty list means growth, level-up
        // and riot all ran without an exception.
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PassengersCarriedPastTheThresholdRevealTheNextCity()
    {
        GameManager gm = Play(GameManager.Difficulty.easy);
        int before = GameManager.money;
        // The bus clone is disabled, so its own updates don't run; only the direct unloadBus call
        // below acts on it.
        var bus = Object.Instantiate(gm.BusA).GetComponent<BusScript>();
        bus.enabled = false;
        bus.targetCity = gm.citiesRevealed.Last();
        // One passenger more than the first threshold pushes the count past it in a single unload.
        int carried = bus.passangersOnBoard = gm.transportedPassangersToReveal[0] + 1;
        bus.unloadBus();
        Run("frames:2");
        CityScript revealed = gm.lastRevealedCity;
        Assert.Equal(3, gm.numberOfrevealedCities);
        Assert.Contains(revealed, gm.citiesRevealed);
        // Each passenger pays 2 and the reveal adds 100: with a threshold of 50, 51 passengers
        // bring 102 + 100 = 202.
        Assert.Equal(before + carried * 2 + 100, GameManager.money);
        Assert.Same(revealed, WarningMaker.instance.lastRevealedCity);
        string shown = Run("dump");
        Assert.Contains("GUI_Tycoon.revealedCities: 3", shown);
        Assert.Contains("GUI_Tycoon.newCityName: " + revealed.name, shown);
        // The transported count starts again at 0 once a city is revealed.
        Assert.Equal(0, gm.transportedPassangers);
    }

    [Fact]
    public void NoCityIsRevealedOnceTheSpawnOrderIsDone()
    {
        GameManager gm = Play(GameManager.Difficulty.easy);
        // Marking every entry of the spawn order as used leaves revealCity nothing to take.
        gm.numberOfrevealedCities = gm.spawnOrder.Length;
        gm.revealCity();
        Run("frames:2");
        Assert.Equal(gm.spawnOrder.Length, gm.numberOfrevealedCities);
        // Only the hometown and the first other city stay revealed.
        Assert.Equal(2, gm.citiesRevealed.Count);
    }

    [Fact]
    public void WarehouseConsumingFourGoodsPays90AndFactoryFollowsFacProduction()
    {
        CityScript home = Play(GameManager.Difficulty.easy).basicTownHall;
        WareHouse warehouse = home.cityWareHouse;
        // Five of each of five goods fill the warehouse before consume is measured.
        home.DeliverResources(out _, new[] { 5, 5, 5, 5, 5 });
        int before = GameManager.money;
        float rating = home.currentRatingBilancy;
        warehouse.consume();
        Assert.Equal(before + 90, GameManager.money);
        Assert.Equal(rating + 60, home.currentRatingBilancy);

        Assert.Equal(GameManager.FacProduction[0], home.fac.CurrentProduction);
        // Setting resources to 10 and unloading 10 lifts the factory from level 0 to 1, and its
        // production follows the FacProduction table's next entry.
        home.resources = 10;
        home.UnloadResources(10);
        Assert.Equal((1, GameManager.FacProduction[1]), (home.fac.lvl, home.fac.CurrentProduction));
    }

    [Theory]
    [InlineData(GameManager.Difficulty.easy, 0)]
    [InlineData(GameManager.Difficulty.medium, 3)]
    public void ConsumingNothingLowersTheRatingAndChargesAboveEasy(GameManager.Difficulty difficulty, int fee)
    {
        CityScript home = Play(difficulty).basicTownHall;
        WareHouse warehouse = home.cityWareHouse;
        // With every good at zero, consume has nothing to take, which is the case that costs
        // rating.
        warehouse.bricks = warehouse.wood = warehouse.oil = warehouse.boxes = warehouse.coal = 0;
        int before = GameManager.money;
        float rating = home.currentRatingBilancy;
        warehouse.consume();
        // Both rows lose 10 rating; the fee taken from the money is 0 on easy and 3 on medium.
        Assert.Equal((before - fee, rating - 10), (GameManager.money, home.currentRatingBilancy));
    }

    [Fact]
    public void AchievementsAreReadAtTheStartAndSetWhenTheirConditionIsMet()
    {
        // The achievement is set before Play, so the game finds it already unlocked when it reads
        // achievements at the start.
        SteamUserStats.SetAchievement("AIR_LINK_HARD");
        GameManager gm = Play(GameManager.Difficulty.hard);
        Assert.True(gm.hasAirLink);
        Assert.False(gm.has100Buses);

        // Called directly on hard, checkSkyScraper unlocks the first-skyscraper achievement.
        gm.checkSkyScraper();
        // One reveal with the counter at 35 unlocks the 15, 25 and 35 town achievements together,
        // so each is judged by reaching at least its count.
        gm.numberOfrevealedCities = 35;
        gm.revealCity();
        foreach (string name in new[] { "1ST_SKYSCAPER_HARD", "TOWN_15_HARD", "TOWN_25_HARD", "TOWN_35_HARD" })
        {
            SteamUserStats.GetAchievement(name, out bool unlocked);
            Assert.True(unlocked, name);
        }
    }

    [Fact]
    public void PassengerAchievementWaitsForTheMillionthPassenger()
    {
        GameManager gm = Play(GameManager.Difficulty.medium);
        // Exactly 1,000,000 transported passengers leaves both the flag and the achievement unset,
        // so the check needs more than a million.
        gm.transportedPassangers = 1_000_000;
        gm.checkPassengers();
        Assert.False(gm.has1Mpas);
        SteamUserStats.GetAchievement("PASSENGER_NORMAL", out bool unlocked);
        Assert.False(unlocked);
    }

    [Fact]
    public void PlayListPlaysInTheGameAndStaysOffWithMusicAtZero()
    {
        Play(GameManager.Difficulty.easy);
        // Host.Script returns the live PlayList object, cast to reach its audio source and its
        // track list.
        PlayList music = (PlayList)Host.Script("PlayList");
        Assert.True(music.source.isPlaying);
        // The clip playing is one of the build soundtracks.
        Assert.Contains(music.source.clip, music.buildSoundtracks);

        // A second start in the same data folder, with the music slider at zero before the new
        // game, gives a PlayList that is disabled and silent.
        Start("slide:Menu.musicVolumeSlider=0", "click:Menu.NewGame", "click:Menu.play", "frames:2");
        music = (PlayList)Host.Script("PlayList");
        Assert.False(music.enabled || music.source.isPlaying);
    }
}
