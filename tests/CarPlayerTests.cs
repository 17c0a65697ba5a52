using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.Vehicles.Car;
using Xunit;
using Object = UnityEngine.Object;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CarPlayerTests
{
    // The race scene as the start builds it, with no saved prefs but PlayersCount.
    static CarPlayer NewRace(int pCarIndex = 1, int playersCount = 0, bool isLocalPlayer = true)
    {
        // LoadEmptyScene resets the scene, time, connections and keys but not PlayerPrefs, so the
        // store is wiped here. DeleteAll only empties memory and writes no file.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("PlayersCount", playersCount);
        Race.BuildScene();
        // SpawnPlayer also adds a network connection, so a test that spawns a second car races
        // with two connections.
        return Race.SpawnPlayer("Ann", pCarIndex, isLocalPlayer);
    }

    /// <summary>
    /// These are bare frames with no steering or throttle from Race. The AI cars stay put, and a
    /// Rigidbody moves only by the velocity the scripts leave it.
    /// </summary>
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    static void Drive(float seconds)
    {
        // Each Step is one 0.02 s frame, so Drive(5.1f) runs about 255 frames. The loop stops on
        // the first frame at or past the end time.
        float end = Time.time + seconds;
        while (Time.time < end)
        {
            Race.Step();
        }
    }

    static void DriveUntil(Func<bool> done)
    {
        while (!done())
        {
            // 120 s of game time is 6000 frames. A two-lap race on the roughly 939 m ring at 30
            // m/s cruising needs about half that, so a stuck car fails here instead of looping
            // forever.
            Assert.True(Time.time < 120, "the race did not get there");
            Race.Step();
        }
    }

    // Calls one of the script's engine messages as the engine does, but lets an exception fail the test.
    static void Message(CarPlayer player, string method)
    {
        // Only non-public instance methods are looked up, so the named message must be private or
        // protected. A thrown exception surfaces as a TargetInvocationException.
        typeof(CarPlayer).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(player, null);
    }

    static Text Ui(string name)
    {
        return GameObject.Find("Canvas/" + name).GetComponent<Text>();
    }

    [Fact]
    public void WholeRace_SavesTheWinnersRowAndPaysTheFinish()
    {
        NewRace();
        Race.Run(300);
        Assert.Equal("ResultsScene", NetworkManager.networkSceneName);
        // With the default playersCount of 0 the AI cars race too, at 24, 21 and 18 m/s. Ann is
        // expected to win and be paid 200.
        Assert.Equal("1. Ann\t\t\t\tPosition 1  $200", PlayerPrefs.GetString("Pos0"));
        Assert.Equal(200, PlayerPrefs.GetInt("CashMoney"));
    }

    [Fact]
    public void Start_AddsTheClassBonusAndHidesThePanelAndFlare()
    {
        // Prefs were just wiped, so 0.35 and 0.33 are the class-2 bonus alone, added by Start in
        // the first frame; a remote copy must leave both at 0.
        CarPlayer player = NewRace(pCarIndex: 2);
        GameObject panel = GameObject.Find("Canvas/RaceResultsPanel");
        Engine.Frame();
        Assert.Equal(0.35f, PlayerPrefs.GetFloat("TurboPowerSliderValue2"), 4);
        Assert.Equal(0.33f, PlayerPrefs.GetFloat("AccSliderValue2"), 4);
        Assert.False(panel.activeSelf);
        Assert.False(player.turboFlare.activeSelf);

        NewRace(pCarIndex: 2, isLocalPlayer: false);
        Engine.Frame();
        Assert.Equal(0, PlayerPrefs.GetFloat("TurboPowerSliderValue2"));
        Assert.Equal(0, PlayerPrefs.GetFloat("AccSliderValue2"));
    }

    [Fact]
    public void OnStartLocalPlayer_EnablesBothCamerasAndReddensTheFollowPlane()
    {
        CarPlayer player = NewRace();
        Assert.All(player.GetComponentsInChildren<Camera>(), camera => Assert.True(camera.enabled));
        Assert.Equal(Color.red, player.carFollowPlane.GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void Update_ShowsTheChosenCarNameTagAndCash()
    {
        CarPlayer player = NewRace(pCarIndex: 2);
        player.pColor = Color.yellow;
        PlayerPrefs.SetInt("CashMoney", 70);
        Engine.Frame();
        Assert.True(player.carsChosen[2].activeSelf);
        Assert.False(player.carsChosen[1].activeSelf);
        // GetComponentsInChildren lists the car, then its children in creation order, so TextMesh
        // 0 is NameTag and TextMesh 2 is SpeedText.
        TextMesh nameTag = player.GetComponentsInChildren<TextMesh>()[0];
        Assert.Equal("Ann", nameTag.text);
        Assert.Equal(Color.yellow, nameTag.color);
        Assert.Equal("Ann", player.gameObject.name);
        Assert.Equal("70", Ui("CashText").text);

        // A remote copy has no HUD of its own, even off course, but still labels its car.
        CarPlayer remote = Race.SpawnPlayer("Bob", 0, false);
        remote.transform.position = Race.cubes[3].position;
        Engine.Frame();
        // Called directly so that an exception in the remote copy's Update fails the test instead
        // of being logged by Engine.Guard.
        Message(remote, "Update");
        Assert.Equal("Bob", remote.GetComponentsInChildren<TextMesh>()[0].text);
    }

    [Fact]
    public void ActivateAiCars_KeepsCompetitorsForFewPlayersAndHidesThemForMore()
    {
        string[] comps = { "Comp1", "Comp2", "Comp3" };
        NewRace(playersCount: 1);
        Frames(10);
        Assert.All(comps, comp => Assert.NotNull(GameObject.Find(comp)));

        NewRace(playersCount: 3);
        Frames(10);
        // Find skips inactive objects, so null means the AI car was deactivated. FindObjectsOfType
        // skips them too, which leaves only the player's Car.
        Assert.All(comps, comp => Assert.Null(GameObject.Find(comp)));
        Assert.Single(Object.FindObjectsOfType<Car>());
    }

    [Fact]
    public void CheckForWrongWay_WarnsWhenTheCarFallsBackUntilTheLapSeam()
    {
        CarPlayer player = NewRace();
        Image wrongWay = GameObject.Find("Canvas/WrongWayImage").GetComponent<Image>();
        void At(int cube)
        {
            player.transform.position = Race.cubes[cube].position;
            Engine.Frame();
        }
        foreach (int cube in new[] { 0, 1, 2, 3, 4 })
        {
            At(cube);
            Assert.False(wrongWay.enabled);
        }
        // RPS_Lap counts a checkpoint only when checkpoint passed+1 is the nearest. Cubes 1 to 4
        // bring the count to 4, the step back to cube 3 leaves it at 4, and cube 5 then makes it
        // 5.
        At(3);
        Assert.True(wrongWay.enabled);
        At(5);
        Assert.False(wrongWay.enabled);
        // The count stays at 5 through cubes 19, 0 and 1, because checkpoint 6 is never the
        // nearest, yet the warning must stay off across the seam from 19 to 0.
        At(19);
        At(0);
        At(1);
        Assert.False(wrongWay.enabled);
    }

    [Fact]
    public void UpdateCarSpeedUI_ShowsSpeedPushesBrakesAndColoursTheTurboText()
    {
        CarPlayer player = NewRace();
        Rigidbody body = player.GetComponent<Rigidbody>();
        Engine.Frame();
        Assert.Equal(Color.red, Ui("TurboText").color);

        body.velocity = new Vector3(0, 0, 20);
        Engine.Frame();
        // 20 m/s is 20 × 2.23693629 ≈ 44.74 mph, shown truncated as 44. Only Engine.Frame ran, so
        // the extra speed can come only from the player's own scripts.
        Assert.Equal("44 mph", player.GetComponentsInChildren<TextMesh>()[2].text);
        Assert.True(body.velocity.z > 20);

        PlayerPrefs.SetFloat("BrakeSliderValue1", 1);
        player.GetComponent<CarController>().BrakeInput = 1;
        float before = body.velocity.z;
        Engine.Frame();
        Assert.True(body.velocity.z < before);

        player.turboCount = 1;
        Engine.Frame();
        Assert.Equal(Color.yellow, Ui("TurboText").color);
    }

    [Fact]
    public void FixedUpdate_HoldsTheCarAtItsClassTopSpeed()
    {
        CarPlayer player = NewRace(pCarIndex: 0);
        Engine.Frame();
        player.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 100);
        Engine.Frame();
        // 140 mph is about 62.6 m/s. The car set to 100 m/s is expected to be cut to class 0's top
        // speed within one frame.
        Assert.InRange(player.GetComponent<CarController>().CurrentSpeed, 140f, 140.1f);

        // A remote copy's speed comes from its own machine.
        CarPlayer remote = Race.SpawnPlayer("Bob", 0, false);
        Engine.Frame();
        remote.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 100);
        Message(remote, "FixedUpdate");
        Assert.Equal(100, remote.GetComponent<Rigidbody>().velocity.z);
    }

    [Fact]
    public void Turbo_IsPickedUpFiredAndDeducted()
    {
        CarPlayer player = NewRace();
        Rigidbody body = player.GetComponent<Rigidbody>();
        Manager manager = Object.FindObjectOfType<Manager>();
        // The Turbo object sits on cube 5. Race.Step sends OnTriggerEnter within 2 m of it and
        // holds X for 0.5 s, and the pickup is expected to remove the object.
        DriveUntil(() => GameObject.Find("Turbo") == null);
        Assert.Equal(1, player.turboCount);
        Assert.Equal("Turbo 1", Ui("TurboText").text);

        float before = body.velocity.magnitude;
        Race.Step();
        Assert.True(player.turboFlare.activeSelf);
        Assert.True(body.velocity.magnitude - before > 0.5f);

        Drive(5.1f);
        Assert.Equal(0, player.turboCount);
        Assert.False(player.turboFlare.activeSelf);

        // Once the burst's last deduction has passed, the server's allowance fires a held turbo
        // without X, and the deduction clears it.
        Drive(0.5f);
        // X was released 0.5 s after the pickup, long before now, so the flare can only come from
        // isTurboAllowed.
        player.turboCount = 1;
        manager.isTurboAllowed = true;
        Drive(0.2f);
        Assert.True(player.turboFlare.activeSelf);
        Drive(5.1f);
        Assert.Equal(0, player.turboCount);
        Assert.False(manager.isTurboAllowed);

        CarPlayer remote = NewRace(isLocalPlayer: false);
        Engine.Frame();
        // The car never left the start line, so the trigger is sent by hand.
        remote.gameObject.SendMessage("OnTriggerEnter", GameObject.Find("Turbo").GetComponent<Collider>());
        Assert.Equal(0, remote.turboCount);
        Assert.NotNull(GameObject.Find("Turbo"));
    }

    [Fact]
    public void UpdateTimerUI_CountsMinutesAndSavesTheTime()
    {
        NewRace();
        // 3050 frames × 0.02 s is 61 s of game time, that is one minute and one second.
        Frames(3050);
        string timer = Ui("TimerText").text;
        Assert.StartsWith("0h:1m:", timer);
        Assert.Equal(timer, PlayerPrefs.GetString("CurrentTimeString"));
    }

    [Fact]
    public void Standings_ShowTheRaceOrderThenTheWinnerAndEndTheRace()
    {
        CarPlayer player = NewRace();
        Drive(1);
        RPS_Position[] cars = Object.FindObjectsOfType<RPS_Position>();
        for (int place = 0; place < cars.Length; place++)
        {
            string name = cars.Single(car => car.currentRacePosition == place).name;
            // cars holds the player and the three AI cars, so rows Pos0 to Pos3 are checked. Each
            // row shows a $0 prize before anyone finishes.
            Assert.Equal((place + 1) + ". " + name + "\t\t\t\tPosition " + (place + 1) + "  $0", PlayerPrefs.GetString("Pos" + place));
        }

        DriveUntil(() => player.GetComponent<RPS_Position>().hasFinished);
        float finish = Time.time;
        Race.Step();
        Assert.Equal("1. Ann\t\t\t\tPosition 1  $200", PlayerPrefs.GetString("Pos0"));
        Assert.StartsWith("You clinched 1st place.", Ui("RaceEndsText").text);
        DriveUntil(() => NetworkManager.networkSceneName != "");
        Assert.Equal("ResultsScene", NetworkManager.networkSceneName);
        // The scene changes 15 s after the finish, which is 750 frames.
        Assert.InRange(Time.time - finish, 14.9f, 15.1f);
    }

    [Fact]
    public void Standings_AndPayoutWithTwoConnectionsShowThePrizeThatIsPaid()
    {
        // Over 2 players the prize is the race position's; a two-player race pays the solo prize.
        foreach (var (playersCount, prize, winner) in new[] { (3, 550, "Someone"), (2, 200, "You") })
        {
            // Bob's spawn adds the second connection. With 3 players the AI cars are hidden, and
            // Ann's first place pays 550 - 150 × 0 = 550.
            CarPlayer player = NewRace(playersCount: playersCount);
            Race.SpawnPlayer("Bob", 0, false);
            GameObject button3 = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos3");
            GameObject button4 = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos4");
            DriveUntil(() => player.GetComponent<RPS_Position>().hasFinished);
            Drive(0.5f);
            // The AI cars race only up to 2 players, and then fill the third and fourth rows.
            Assert.Equal(playersCount == 2, button3.activeSelf);
            Assert.Equal(playersCount == 2, button4.activeSelf);
            Assert.Equal("1. Ann\t\t\t\tPosition 1  $" + prize, PlayerPrefs.GetString("Pos0"));
            Assert.StartsWith(winner + " clinched 1st place.", Ui("RaceEndsText").text);
            Assert.Equal(prize, PlayerPrefs.GetInt("CashMoney"));
        }
    }

    [Fact]
    public void Standings_LoneCarOrEmptyNameNeedsACompetitor()
    {
        NewRace(playersCount: 3);
        Frames(10);
        Assert.Equal("You need a competitor", PlayerPrefs.GetString("Pos1"));

        CarPlayer player = NewRace();
        player.pname = "";
        Engine.Frame();
        Assert.Equal("You need a competitor", PlayerPrefs.GetString("Pos1"));
    }

    [Fact]
    public void AddMullation_PaysASoloWinOnceAndShowsTheResultsASecondLater()
    {
        CarPlayer player = NewRace();
        GameObject panel = GameObject.Find("Canvas/RaceResultsPanel");
        DriveUntil(() => player.GetComponent<RPS_Position>().hasFinished);
        Drive(0.9f);
        // At 0.9 s after the finish the panel is still hidden; by 2.9 s it shows. Cash of 200, not
        // a multiple of it, shows the prize was paid once.
        Assert.False(panel.activeSelf);
        Drive(2);
        Assert.True(panel.activeSelf);
        Assert.Equal(200, PlayerPrefs.GetInt("CashMoney"));
    }

    [Fact]
    public void EndGameAndShowResults_ChangesSceneAndSpendsTheCarKeys()
    {
        CarPlayer player = NewRace();
        Engine.Frame();
        // The test expects no scene change from this command, unlike EndGameAndShowResults below.
        player.CmdEndGame("MenuScene");
        Assert.Equal("", NetworkManager.networkSceneName);

        PlayerPrefs.SetFloat("BrakeSliderValue1", 1);
        PlayerPrefs.SetFloat("TurboMagnetSliderValue1", 1);
        PlayerPrefs.SetInt("CarFreeRides1", 3);
        PlayerPrefs.SetInt("CurrentCarIndex", 1);
        player.EndGameAndShowResults();
        Assert.Equal("ResultsScene", NetworkManager.networkSceneName);
        Assert.All(new[] { "AccSliderValue1", "BrakeSliderValue1", "TurboPowerSliderValue1", "TurboMagnetSliderValue1" },
            key => Assert.Equal(0, PlayerPrefs.GetFloat(key)));
        Assert.Equal(0, PlayerPrefs.GetInt("CarFreeRides1"));
        Assert.Equal(0, PlayerPrefs.GetInt("CurrentCarIndex"));

        // A rented car spends its rental and keeps its free rides.
        PlayerPrefs.SetString("Rented1", "Yes");
        PlayerPrefs.SetInt("CarFreeRides1", 3);
        player.EndGameAndShowResults();
        Assert.Equal("", PlayerPrefs.GetString("Rented1"));
        Assert.Equal(3, PlayerPrefs.GetInt("CarFreeRides1"));

        // A bought car stays the current one.
        PlayerPrefs.SetString("Purchased1", "Yes");
        PlayerPrefs.SetInt("CurrentCarIndex", 1);
        player.EndGameAndShowResults();
        Assert.Equal(1, PlayerPrefs.GetInt("CurrentCarIndex"));
    }

    [Fact]
    public void EndGameAndShowResults_RunsOnceWhenTheLastOrALoneCarFinishes()
    {
        // Over 2 players the AI cars stay hidden and the player races alone.
        foreach (int playersCount in new[] { 0, 3 })
        {
            NewRace(playersCount: playersCount);
            PlayerPrefs.SetString("Rented1", "Yes");
            PlayerPrefs.SetInt("CarFreeRides1", 3);
            Drive(0.2f);
            // Every car is on its last checkpoint, the finish line: the AI cars finish just before the player.
            foreach (RPS_Lap lap in Object.FindObjectsOfType<RPS_Lap>())
            {
                // 2 laps × 20 cubes - 1 = 39. The next checkpoint is cube 0, still the nearest
                // after 0.2 s, so each car finishes on its next Update. The AI cars were created
                // first, so their scripts update earlier in that frame.
                lap.checkpointsPassed = Race.Laps * Race.cubes.Length - 1;
            }
            Drive(17);
            // 17 s covers the 15 s wait between the finish and the scene change.
            Assert.Equal("ResultsScene", NetworkManager.networkSceneName);
            // The end spends the rental; a second end would take the free rides as well.
            Assert.Equal("", PlayerPrefs.GetString("Rented1"));
            Assert.Equal(3, PlayerPrefs.GetInt("CarFreeRides1"));
        }
    }

    [Fact]
    public void OnTriggerEnter_PutsTheCarBackOnTheNearestCube()
    {
        CarPlayer player = NewRace();
        CarPlayer other = Race.SpawnPlayer("Bob", 1, false);
        GameObject terrain = new GameObject("Terrain") { tag = "Terrain" };
        terrain.AddComponent<Collider>();
        Engine.Frame();
        foreach (GameObject hit in new[] { terrain, other.gameObject, GameObject.Find("Comp1") })
        {
            // Scaling cube 7's position by 1.2 puts the car 30 m outside the ring of radius 150,
            // with cube 7 still the nearest cube.
            player.transform.position = Race.cubes[7].position * 1.2f;
            player.gameObject.SendMessage("OnTriggerEnter", hit.GetComponent<Collider>());
            Assert.Equal(Race.cubes[7].position, player.transform.position);
            Engine.Frame();
        }
    }

    [Fact]
    public void Leaving_TakesTheCarOutOfTheStandings()
    {
        CarPlayer player = NewRace();
        Engine.Frame();
        RPS_Storage storage = Object.FindObjectOfType<RPS_Storage>();
        RPS_Position position = player.GetComponent<RPS_Position>();
        NetworkServer.Destroy(player.gameObject);
        Assert.DoesNotContain(position, storage.positionScript);

        player = NewRace();
        Engine.Frame();
        storage = Object.FindObjectOfType<RPS_Storage>();
        position = player.GetComponent<RPS_Position>();
        player.QuitGame();
        Assert.True(Application.isQuitting);
        Assert.DoesNotContain(position, storage.positionScript);
        Assert.True(GameObject.Find("ButtonSound").GetComponent<AudioSource>().isPlaying);
    }

    [Fact]
    public void RacePositions_RankByProgressAndKeepTheFinishingOrder()
    {
        PlayerPrefs.DeleteAll();
        Race.BuildScene();
        // No player is spawned and only Engine.Frame runs, so the AI cars move only where Pass
        // places them. Each placement raises RPS_Lap's count by one.
        GameObject[] comps = { GameObject.Find("Comp1"), GameObject.Find("Comp2"), GameObject.Find("Comp3") };
        RPS_Position Position(int comp) => comps[comp].GetComponent<RPS_Position>();
        RPS_Lap Lap(int comp) => comps[comp].GetComponent<RPS_Lap>();
        void Pass(int comp, int checkpoints)
        {
            for (int i = 0; i < checkpoints; i++)
            {
                comps[comp].transform.position = Race.cubes[(Lap(comp).checkpointsPassed + 1) % Race.cubes.Length].position;
                Engine.Frame();
            }
        }

        // Comp1 sits past checkpoint 1, nearer checkpoint 2 than Comp2, which is a lap ahead on checkpoint 1.
        Pass(0, 1);
        comps[0].transform.position += (Race.cubes[2].position - Race.cubes[1].position) * 0.4f;
        Pass(1, 21);
        Pass(2, 3);
        // Unfinished cars rank by checkpoints passed: Comp2 with 21 is 0, Comp3 with 3 is 1, and
        // Comp1 with 1 is 2.
        Assert.Equal(new[] { 2, 0, 1 }, Enumerable.Range(0, 3).Select(comp => Position(comp).currentRacePosition));

        // Comp3 finishes first, then Comp2, then Comp1, which then goes round once more.
        Pass(2, 37);
        Pass(1, 19);
        Pass(0, 39);
        // Each car reached 40 = 2 × 20 in turn, so the finish places are 0, 1 and 2 and the prizes
        // 550, 400 and 250.
        Assert.True(Lap(0).hasFinished);
        Lap(0).hasFinished = false;
        // Twenty more checkpoints take Comp1 to 60. RPS_Lap finishes a car only at exactly 40, so
        // the cleared flag stays off.
        Pass(0, 20);
        Assert.False(Lap(0).hasFinished);
        Assert.Equal(new[] { 2, 1, 0 }, Enumerable.Range(0, 3).Select(comp => Position(comp).currentRacePosition));
        Assert.All(Enumerable.Range(0, 3), comp => Assert.True(Position(comp).hasFinished));
        Assert.Equal(new[] { 250, 400, 550 }, Enumerable.Range(0, 3).Select(comp => Position(comp).mullaOnPosition));
    }
}
