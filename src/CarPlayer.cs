using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

using UnityEngine.UI;
using Facebook.Unity;

public class CarPlayer : NetworkBehaviour
{

    #region Variables


    [SyncVar]
    public string pname = "player";
    [SyncVar]
    public Color pColor = Color.white;
    [SyncVar]
    public int pCarIndex = 1;

    public GameObject[] carsChosen;

    [SyncVar]
    public string raceEndsTextString;
    private Text raceEndsText;
    private float distanceBetweenCarAndWayPoint;
    public HashSet<string> onlinePlayersNamesList = new HashSet<string>();
    public List<float> onlinePlayersDistanceToWaypoint = new List<float>();

    private Transform myTransform;
    public GameObject carFollowPlane;
    public bool isToShowResults;

    #endregion

    private int selectedCarIndex = 0;

    private float fireRate = 10f;
    public GameObject turboFlare;
    private Text speedText; // To show speed on Player model

    private Text timerText;
    // speed and turbo
    private Text turboText;

    private float secondsCount;
    private int minuteCount;
    private int hourCount;

    private float previousHVal, previousVVal;
    private Vector3 currentCarPosition;


    private Car[] carClones;
    Text[] textForPos = new Text[4];
    private GameObject racePanel;

    private float currentCarSpeed;
    private float brakeInput;
    public int turboCount;
    private bool isColliding;
    private Vector3 carLastPos;
    private bool isTurboAllowed;

    private float lastfired = 0.0f; // will be used to determine time betweer fired particles

    private Manager manager;

    // For Real Positions
    private RPS_Storage storageScript;
    private RPS_Position posScript;
    private RPS_Lap rps_lap;
    private List<int> passedTracksIndex = new List<int>();
    private int pos1Money = 550, pos2Money = 400, pos3Money = 250, pos4Money = 100;
    private string you = "Someone";
    private Text textForPos1;
    private Text textForPos2;
    private Text textForPos3;
    private Text textForPos4;
    private GameObject buttonForPos2;
    private GameObject buttonForPos3;
    private GameObject buttonForPos4;
    private Text cashText;
    private RPS_Lap rps_lap2;
    private RPS_Lap lap;
    private RPS_Position posScript2;
    private GameObject lobbyManager;
    public GameObject quitButton;

    // For determining if car is going through the wrong track
    public Transform[] cubesOnTrack;
    private Image wrongWayImage;
    private int index;
    private int indexOfCurrentCLosestCube;

    private GameObject audioManager;

    private bool isToreduceTurbo;


    private int connectedPlayerCount;


    // To compete with other players
    private GameObject comp1;
    private GameObject comp2;
    private GameObject comp3;

    private CarPlayer[] carPlayers;
    private Rigidbody rigidBody;
    private float topSpeed;
    private int stuckOnAi;

    private AudioSource turboAudio, buttonSound;
    private AudioSource turboAttractSound;
    private bool hasPlayed;

    // For Time runing out while on road
    private float timeOutTheRoad;
    private bool hasExitedRoad;

    [SyncVar]
    public float timeLeftToendGame = 300.0f;
    public delegate void Function();

    private const string ResultsSceneName = "ResultsScene";

    #region startMethod

    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
        manager = FindObjectOfType<Manager>();
        // Remote copies skip every lookup below, so their UI references stay null.
        if (!isLocalPlayer)
        {
            return;
        }

        cashText = GameObject.Find("Canvas/CashText").GetComponent<Text>();
        isToShowResults = false;
        // Assumes every player has played for 0 min and o seconds
        minuteCount = 0;
        hourCount = 0;


        // Displays the time on the game screen
        timerText = GameObject.Find("Canvas/TimerText").GetComponent<Text>();
        // determines to display the wrong way red image
        wrongWayImage = GameObject.Find("Canvas/WrongWayImage").GetComponent<Image>();

        raceEndsText = GameObject.Find("Canvas/RaceEndsText").GetComponent<Text>();
        // Gets the text that displays positions on the result panel
        textForPos[0] = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos1/Text").GetComponent<Text>();
        textForPos[1] = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos2/Text").GetComponent<Text>();
        textForPos[2] = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos3/Text").GetComponent<Text>();
        textForPos[3] = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos4/Text").GetComponent<Text>();
        buttonForPos2 = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos2");
        buttonForPos3 = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos3");
        buttonForPos4 = GameObject.Find("Canvas/RaceResultsPanel/ButtonForPos4");
        // Gets the sound to play when canvas appears
        turboAudio = GameObject.Find("TurboSound").GetComponent<AudioSource>();
        buttonSound = GameObject.Find("ButtonSound").GetComponent<AudioSource>();
        turboAttractSound = GameObject.Find("TurboAttractSound").GetComponent<AudioSource>();

        turboFlare.SetActive(false);

        rigidBody = gameObject.GetComponent<Rigidbody>();


        // Boolean to determine that the turbo will play once to emmit sound
        hasPlayed = false;

        racePanel = GameObject.Find("Canvas/RaceResultsPanel");
        racePanel.SetActive(false);
        isTurboAllowed = false;


        // Determines the amount of players connected in realtime
        connectedPlayerCount = NetworkServer.connections.Count;




        // Invoke AI after 0.1 seconds with an interval of 2 seconds
        InvokeRepeating("ActivateAiCars", 0.1f, 2.0f);
        // Powers will not be random but based on the category of the car 
        if (pCarIndex == 0)
        {
            // These slider values accumulate in PlayerPrefs on every Start. EndGameAndShowResults
            // deletes the keys, so the class bonus is added once per race. Class 0 caps at 140
            // mph, class 1 at 200 and class 2 at 240.
            PlayerPrefs.SetFloat("TurboPowerSliderValue" + pCarIndex, PlayerPrefs.GetFloat("TurboPowerSliderValue" + pCarIndex) + 0.15f);
            PlayerPrefs.Save();
            PlayerPrefs.SetFloat("AccSliderValue" + pCarIndex, PlayerPrefs.GetFloat("AccSliderValue" + pCarIndex) + 0.10f);
            PlayerPrefs.Save();
            topSpeed = 140.0f;
        }
        else if (pCarIndex == 1)
        {
            PlayerPrefs.SetFloat("TurboPowerSliderValue" + pCarIndex, PlayerPrefs.GetFloat("TurboPowerSliderValue" + pCarIndex) + 0.23f);
            PlayerPrefs.Save();
            PlayerPrefs.SetFloat("AccSliderValue" + pCarIndex, PlayerPrefs.GetFloat("AccSliderValue" + pCarIndex) + 0.20f);
            PlayerPrefs.Save();
            topSpeed = 200.0f;
        }
        else if (pCarIndex == 2)
        {
            PlayerPrefs.SetFloat("TurboPowerSliderValue" + pCarIndex, PlayerPrefs.GetFloat("TurboPowerSliderValue" + pCarIndex) + 0.35f);
            PlayerPrefs.Save();
            PlayerPrefs.SetFloat("AccSliderValue" + pCarIndex, PlayerPrefs.GetFloat("AccSliderValue" + pCarIndex) + 0.33f);
            PlayerPrefs.Save();
            topSpeed = 240.0f;
        }
    }
    #endregion
    void StartRace()
    {
        // Physics only moves the car once it is no longer kinematic.
        gameObject.GetComponent<Rigidbody>().isKinematic = false;
    }
    #region AiCarActivator

    /// <summary>
    /// Activates the ai cars.
    /// </summary>
    private void ActivateAiCars()
    {
        carPlayers = FindObjectsOfType<CarPlayer>();


        comp1 = GameObject.Find("Comp1");
        comp2 = GameObject.Find("Comp2");
        comp3 = GameObject.Find("Comp3");


        // The same threshold of more than 2 players decides the award source in AddMullation.
        if (PlayerPrefs.GetInt("PlayersCount") > 2)
        {
            comp1.SetActive(false);
            comp2.SetActive(false);
            comp3.SetActive(false);
        }
        else
        {
            comp1.SetActive(true);
            comp2.SetActive(true);
            comp3.SetActive(true);
        }


    }
    #endregion

    /// <summary>
    /// Activates the selected car.
    /// </summary>
    private void ActivateSelectedCar()
    {
        selectedCarIndex = pCarIndex;
        for (int i = 0; i < carsChosen.Length; i++)
        {
            if (i == selectedCarIndex)
            {
                carsChosen[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Adds the mullation.
    /// </summary>
    public void AddMullation()
    {
        for (int i = 0; i < carClones.Length; i++)
        {
            // Positions are 0-based, so this matches at most one i per call.
            if (posScript.currentRacePosition == i)
            {
                if (rps_lap2.hasFinished && carClones.Length > 1)
                {
                    // With more than 2 players the award comes from the position script. Otherwise
                    // fixed amounts of 200/100/50/20 are paid, the same as the solo column of the
                    // results rows.
                    if (PlayerPrefs.GetInt("PlayersCount") > 2)
                    {
                        PlayerPrefs.SetInt("CashMoney", PlayerPrefs.GetInt("CashMoney") + posScript.mullaOnPosition);
                        PlayerPrefs.Save();
                    }
                    else
                    {
                        if (posScript.currentRacePosition == 0)
                        {
                            PlayerPrefs.SetInt("CashMoney", PlayerPrefs.GetInt("CashMoney") + 200);
                            PlayerPrefs.Save();
                            you = "You";
                        }
                        else if (posScript.currentRacePosition == 1)
                        {
                            PlayerPrefs.SetInt("CashMoney", PlayerPrefs.GetInt("CashMoney") + 100);
                            PlayerPrefs.Save();
                        }
                        else if (posScript.currentRacePosition == 2)
                        {
                            PlayerPrefs.SetInt("CashMoney", PlayerPrefs.GetInt("CashMoney") + 50);
                            PlayerPrefs.Save();
                        }
                        else
                        {
                            PlayerPrefs.SetInt("CashMoney", PlayerPrefs.GetInt("CashMoney") + 20);
                            PlayerPrefs.Save();
                        }


                    }

                    Invoke("LoadResultsSceneForLocal", 1.0f);

                    // Only the last-placed finisher (position count-1) also moves everyone to the
                    // results scene, in place of the end already set for 15 s after the first finish.
                    if (posScript.currentRacePosition == carClones.Length - 1)
                    {
                        CancelInvoke("EndGameAndShowResults");
                        Invoke("EndGameAndShowResults", 1.0f);
                    }
                    // Lowers the award for the next payout read from this script by 150. For
                    // example, 550 becomes 400.
                    posScript.mullaOnPosition = posScript.mullaOnPosition - 150;
                    // AddMullation runs every frame, so clearing hasFinished keeps a finish from
                    // being paid more than once.
                    rps_lap2.hasFinished = false;
                }
                else if (rps_lap2.hasFinished)
                {
                    Invoke("EndGameAndShowResults", 1.0f);
                    rps_lap2.hasFinished = false;
                }
            }
        }

    }

    #region NetworkCommands
    /// <summary>
    /// Runs on the server. Because raceEndsTextString is a SyncVar, the server's value is pushed to
    /// clients and read back at the results text.
    /// </summary>
    [Command]
    public void CmdShowRaceEndText()
    {
        if (isLocalPlayer)
        {
            timeLeftToendGame -= Time.deltaTime;

        }
        // Displays the name of the player who won. Even if it's disconnected
        raceEndsTextString = you + " clinched 1st place.\n Race ends in " + 15 + " seconds";
        PlayerPrefs.SetString("IsToShowAds", "Yes");
        PlayerPrefs.Save();
    }

    public void EndGameAndShowResults()
    {
        CmdEndGame(ResultsSceneName);



        // Drops the per-race slider bonuses so the next race starts from unset (0) values.
        PlayerPrefs.DeleteKey("AccSliderValue" + selectedCarIndex);
        PlayerPrefs.DeleteKey("BrakeSliderValue" + selectedCarIndex);
        PlayerPrefs.DeleteKey("TurboPowerSliderValue" + selectedCarIndex);
        PlayerPrefs.DeleteKey("TurboMagnetSliderValue" + selectedCarIndex);
        // A car neither rented nor purchased loses its free-ride key. Otherwise the rental is
        // consumed.
        if (PlayerPrefs.GetString("Rented" + selectedCarIndex) != "Yes" && PlayerPrefs.GetString("Purchased" + selectedCarIndex) != "Yes")
        {
            PlayerPrefs.DeleteKey("CarFreeRides" + selectedCarIndex);
        }
        else
        {
            PlayerPrefs.DeleteKey("Rented" + selectedCarIndex);
        }

        // Any car the player does not own is replaced by car 0 for the next session.
        if (PlayerPrefs.GetString("Purchased" + selectedCarIndex) != "Yes")
        {
            PlayerPrefs.SetInt("CurrentCarIndex", 0);
            PlayerPrefs.Save();
        }


    }
    #endregion
    #region WrongWayDetector
    private void CheckForWrongWay()
    {

        indexOfCurrentCLosestCube = System.Array.IndexOf(cubesOnTrack, GetClosestCubeOnTrack(cubesOnTrack));
        if (!passedTracksIndex.Contains(indexOfCurrentCLosestCube))
        {
            passedTracksIndex.Add(indexOfCurrentCLosestCube);
        }
        // The visited list holds each cube index once, in first-visit order. The car is on course
        // only when the nearest cube is the newest entry. After cubes 0..4 the count is 5, so
        // nearest cube 4 is fine, while falling back to cube 3 gives 4 != 3 and raises the
        // warning.
        if ((passedTracksIndex.Count - 1) != indexOfCurrentCLosestCube)
        {
            // Cube 19 is treated as the lap seam, where the list restarts. Reaching it never
            // raises the warning.
            if (indexOfCurrentCLosestCube != 19 && wrongWayImage != null)
            {
                wrongWayImage.enabled = true;
            }



        }
        else
        {
            if (wrongWayImage != null)
            {
                wrongWayImage.enabled = false;
            }
        }

        // Clearing at cube 19 lets the next lap rebuild the order from scratch.
        if (indexOfCurrentCLosestCube == 19)
        {
            passedTracksIndex.Clear();
        }
    }

    /// <summary>
    /// Gets the closest cube on track.
    /// </summary>
    /// <returns>The closest cube on track.</returns>
    /// <param name="cubes">Cubes on track.</param>

    private Transform GetClosestCubeOnTrack(Transform[] cubes)
    {

        // Squared distances avoid a square root and keep the same ordering. Ties keep the earlier
        // cube, and an empty array returns null.
        Transform bestTarget = null;
        float closestDistanceSqr = Mathf.Infinity;
        Vector3 currentPosition = transform.position;

        foreach (Transform potentialTarget in cubes)
        {
            Vector3 directionToTarget = potentialTarget.position - currentPosition;
            float dSqrToTarget = directionToTarget.sqrMagnitude;

            if (dSqrToTarget < closestDistanceSqr)
            {
                closestDistanceSqr = dSqrToTarget;
                bestTarget = potentialTarget;
            }
        }

        return bestTarget;
    }

    #endregion


    /// <summary>
    /// fixedUpdate always called when updating rodigbody
    /// </summary>


    #region FixedUpdate

    void FixedUpdate()
    {
        // To limit speed to the top speed. A remote copy's Start set neither rigidBody nor topSpeed; its own machine limits it.
        if (isLocalPlayer && rigidBody.velocity.magnitude * 2.23693629f > topSpeed)
        {
            // The speed is read in mph: 2.23693629 converts metres per second to mph. The
            // direction is kept and the length is clamped, so with topSpeed 200 the velocity is
            // capped at 200 / 2.2369 ≈ 89.4 m/s.
            rigidBody.velocity = (topSpeed / 2.23693629f) * rigidBody.velocity.normalized;
        }
    }

    #endregion

    #region Update
    // Update is called once per frame
    void Update()
    {
        print(quitButton);

        // Gets the audio manage, useful when setting the sounds to mute 
        audioManager = GameObject.FindWithTag("AudioManager");
        // Destory it because the car is killed
        Destroy(audioManager);





        //====================================Check for wrong way Detection

        CheckForWrongWay();

        // Get the script from the RPS_Storage script
        storageScript = GameObject.Find("RPS_Storage").GetComponent<RPS_Storage>();
        posScript = gameObject.GetComponent<RPS_Position>();
        rps_lap2 = gameObject.GetComponent<RPS_Lap>();


        // Update runs every frame, so this guard registers each car's position script once.
        if (!storageScript.positionScript.Contains(posScript))
        {
            storageScript.positionScript.Add(posScript);
        }
        // This handles the turbo count and text of this player
        turboText = GameObject.Find("Canvas/TurboText").GetComponent<Text>();


        // firstly this person it's not colling
        isColliding = false;

        // Make the plane always level
        carFollowPlane.transform.rotation = Quaternion.identity;

        // Get access to the textMesh and set the text and color as the user desires

        GetComponentsInChildren<TextMesh>()[0].text = pname;
        GetComponentsInChildren<TextMesh>()[0].color = pColor;
        // The results rows read this name from each Car's GameObject.
        name = pname;

        // Output the sum of money on the screen

        if (isLocalPlayer)
        {

            cashText.text = PlayerPrefs.GetInt("CashMoney") + string.Empty;
        }



        // Activates the Car the user has chosen in the carselction page
        ActivateSelectedCar();
        UpdateCarSpeedUI();
        // A remote copy's Start set no HUD, and its payout is made on its own machine.
        if (!isLocalPlayer)
        {
            return;
        }
        UpdateTimerUI();
        DoTheCarPositionAndMoneyThings();
        // Deferred one frame so the payout reads positions after this frame's updates have run.
        InvokeNextFrame(AddMullation);
    }

    #endregion


    private void DoTheCarPositionAndMoneyThings()
    {

        carClones = FindObjectsOfType<Car>();
        PlayerPrefs.SetInt("TotalCars", carClones.Length);
        PlayerPrefs.Save();
        for (int i = 0; i < carClones.Length; i++)
        {
            // An empty name or a lone car goes to the "need a competitor" branch.
            if (carClones[i].name != string.Empty && carClones.Length > 1)
            {


                posScript2 = carClones[i].GetComponent<RPS_Position>();

                // Shows buttons for available drivers
                if (carClones.Length == 1)
                {
                    buttonForPos2.SetActive(false);
                    buttonForPos3.SetActive(false);
                    buttonForPos4.SetActive(false);
                }
                else if (carClones.Length == 2)
                {
                    buttonForPos3.SetActive(false);
                    buttonForPos4.SetActive(false);
                }
                else if (carClones.Length == 3)
                {
                    buttonForPos3.SetActive(true);
                    buttonForPos4.SetActive(false);
                }
                else if (carClones.Length > 3)
                {
                    buttonForPos3.SetActive(true);
                    buttonForPos4.SetActive(true);
                }

                // You always have a fixed position, which is zero (current pos)
                if (posScript2.currentRacePosition == 0)
                {


                    // An unfinished car shows $0. As in AddMullation, up to 2 players use the solo
                    // amounts 200/100/50/20, and more players use 550/400/250/100.
                    if (!posScript2.hasFinished)
                    {
                        pos1Money = 0;
                    }
                    else if (PlayerPrefs.GetInt("PlayersCount") <= 2)
                    {
                        pos1Money = 200;
                    }
                    else
                    {
                        pos1Money = 550;
                    }





                    textForPos[0].text = (1) + ". " + carClones[i].name + "\t\t\t\t" +
                                                 "Position " + (1) + "  $" + pos1Money;

                    // Keys Pos0..Pos3 carry the results rows to the next scene.
                    PlayerPrefs.SetString("Pos" + (0), textForPos[0].text);


                    cashText.text = PlayerPrefs.GetInt("CashMoney") + string.Empty;



                    // Gets second position
                }
                else if (posScript2.currentRacePosition == 1)
                {
                    if (!posScript2.hasFinished)
                    {
                        pos2Money = 0;
                    }
                    else if (PlayerPrefs.GetInt("PlayersCount") <= 2)
                    {
                        pos2Money = 100;
                    }
                    else
                    {
                        pos2Money = 400;
                    }
                    textForPos[1].text = (2) + ". " + carClones[i].name + "\t\t\t\t" +
                                                 "Position " + (2) + "  $" + pos2Money;

                    PlayerPrefs.SetString("Pos" + (1), textForPos[1].text);



                    cashText.text = PlayerPrefs.GetInt("CashMoney") + string.Empty;


                }
                else if (posScript2.currentRacePosition == 2)
                {
                    if (!posScript2.hasFinished)
                    {
                        pos3Money = 0;
                    }
                    else if (PlayerPrefs.GetInt("PlayersCount") <= 2)
                    {
                        pos3Money = 50;
                    }
                    else
                    {
                        pos3Money = 250;
                    }
                    textForPos[2].text = (3) + ". " + carClones[i].name + "\t\t\t\t" +
                                                     "Position " + (3) + "  $" + pos3Money;

                    PlayerPrefs.SetString("Pos" + (2), textForPos[2].text);



                    cashText.text = PlayerPrefs.GetInt("CashMoney") + string.Empty;

                }

                else if (posScript2.currentRacePosition == 3)
                {
                    if (!posScript2.hasFinished)
                    {
                        pos4Money = 0;
                    }
                    else if (PlayerPrefs.GetInt("PlayersCount") <= 2)
                    {
                        pos4Money = 20;
                    }
                    else
                    {
                        pos4Money = 100;
                    }
                    textForPos[3].text = (4) + ". " + carClones[i].name + "\t\t\t\t" +
                                                     "Position " + (4) + "  $" + pos4Money;

                    PlayerPrefs.SetString("Pos" + (3), textForPos[3].text);



                    cashText.text = PlayerPrefs.GetInt("CashMoney") + string.Empty;
                }

                PlayerPrefs.Save();


                if (posScript2.hasFinished)
                {
                    CmdShowRaceEndText();
                    raceEndsText.text = raceEndsTextString;



                    // The 15 s delay matches the "Race ends in 15 seconds" text. It is set once a race.
                    if (!isToShowResults)
                    {
                        isToShowResults = true;
                        Invoke("EndGameAndShowResults", 15.0f);
                    }
                }

            }
            else
            {
                // Reached when the car name is empty or only one car exists. It overwrites the
                // second row's key.
                PlayerPrefs.SetString("Pos" + (1), "You need a competitor");
                PlayerPrefs.Save();
            }
        }
    }

    #region UI

    public void UpdateTimerUI()
    {

        secondsCount += Time.deltaTime;

        timerText.text = hourCount.ToString() + "h:" + minuteCount.ToString() + "m:" + (int)secondsCount + "s";

        // Resetting to 0 drops the fraction past 60, so 60.02 s becomes 0.
        if (secondsCount >= 60)
        {
            minuteCount++;
            secondsCount = 0;
        }
        else if (minuteCount >= 60)
        {
            hourCount++;
            minuteCount = 0;
        }
        // Saves time device time to sortPlayerPanel
        for (int i = 0; i < 1; i++)
        {
            PlayerPrefs.SetString("CurrentTimeString", timerText.text);
        }



    }



    private void UpdateCarSpeedUI()
    {
        currentCarSpeed = GetComponent<UnityStandardAssets.Vehicles.Car.CarController>().CurrentSpeed;


        brakeInput = GetComponent<UnityStandardAssets.Vehicles.Car.CarController>().BrakeInput;

        int currentSpeed = (int)currentCarSpeed;
        GetComponentsInChildren<TextMesh>()[2].text = currentSpeed + " mph";

        if (currentCarSpeed > 30)
        {
            // Above 30 mph a push is added on every call, scaled by AccSliderValue. A slider value
            // of 0.2 gives 2000 N along the camera's forward, not the car's.
            AddTurbo(10000.0f * PlayerPrefs.GetFloat("AccSliderValue" + selectedCarIndex)); // Used to get the increased acceleration
        }


        if (brakeInput >= 0.9f)
        {

            // Hard braking pushes backward. An unset BrakeSliderValue reads as 0 and adds no
            // force.
            AddTurbo(-3000.0f * PlayerPrefs.GetFloat("BrakeSliderValue" + selectedCarIndex));

        }


        // Manually handles when to left turbo to warn user
        if (turboCount <= 0)
        {
            turboText.color = Color.red;
        }
        else
        {
            turboText.color = Color.yellow;
        }

        if (Input.GetKey(KeyCode.X))
        {
            // The player can use Turbo now
            if (turboCount > 0)
            {
                Turbo();
            }
        }

        // Used when Turbo is allowed from the server
        if (Time.time - lastfired > 1 / fireRate)
        {
            lastfired = Time.time;
            if (manager.isTurboAllowed)
            {
                if (turboCount > 0)
                {
                    Turbo();
                }
            }

        }
        Debug.Log("is turbo allowed " + isTurboAllowed);



    }
    #endregion

    #region Turbos
    /// <summary>
    /// Deducts the Turbo.
    /// </summary>
    void DeductTurbo()
    {

        if (isLocalPlayer)
        {

            // A queued DeductTurbo takes a turbo away only if Turbo has run since the last
            // deduction. Other calls waiting from the same burst see the flag set and only refresh
            // the text.
            if (turboCount > 0 && !isToreduceTurbo)
            {
                turboCount--;
                isToreduceTurbo = true;
                // Clearing manager.isTurboAllowed stops the automatic turbo path in
                // UpdateCarSpeedUI until it is set again.
                DissallowTurbo();
            }

            turboText.text = "Turbo " + turboCount;

        }


    }

    /// <summary>
    /// Adds Turbo in the force direction.
    /// </summary>
    /// <param name="force">Force.</param>
    void AddTurbo(float force)
    {
        GetComponent<Rigidbody>().AddForce(GetComponentInChildren<Camera>().transform.forward * force);
    }
    /// <summary>
    /// Turbo this instance.
    /// </summary>
    public void Turbo()
    {
        // Re-arms the single deduction that fires 5 s later.
        isToreduceTurbo = false;
        turboFlare.SetActive(true);
        // Scaled by the class bonus. From an unset key, class 1 gets 0.23 × 200000 = 46000.
        AddTurbo(200000.0f * PlayerPrefs.GetFloat("TurboPowerSliderValue" + selectedCarIndex)); // Gets the slider value for the selectedCar


        print(PlayerPrefs.GetFloat("TurboPowerSliderValue" + selectedCarIndex) * (200000.0f));

        Invoke("DeductTurbo", 5.0f);
        // hasPlayed limits the turbo sound to once per pickup; a pickup clears it again.
        if (!turboAudio.isPlaying && !hasPlayed)
        {
            turboAudio.Play();
            hasPlayed = true;
        }


    }

    private void DissallowTurbo()
    {
        manager.isTurboAllowed = false;
        turboFlare.SetActive(false);

    }
    #endregion

    #region LocalPlayerStufs

    /// <summary>
    /// On the start of the local player.
    /// </summary>
    public override void OnStartLocalPlayer()
    {
        // Only the local player's two child cameras are enabled, so remote cars never render to
        // this screen.
        GetComponentsInChildren<Camera>()[0].enabled = true;
        GetComponentsInChildren<Camera>()[1].enabled = true;

        // To let players know which player they are in. Gives the carfollow plane a red color
        carFollowPlane.GetComponent<Renderer>().material.color = Color.red;
    }

    #endregion

    /// <summary>
    /// Raises the network destroy event.
    /// </summary>
    public override void OnNetworkDestroy()
    {
        // Removes the car from the shared ranking list so positions no longer count it.
        storageScript.positionScript.Remove(posScript);
    }

    #region Invoking Functions

    /// <summary>
    /// This method can be used to call functions which are on a priority list. MEaning the function you will use it for will rely on other function to be on the LatePass. Else you might get an error like: 'an object has been destroyed but is still referenced'
    /// </summary>
    /// <param name="function">The function to call on the next frame.</param>
    public void InvokeNextFrame(Function function)
    {
        try
        {
            StartCoroutine(_InvokeNextFrame(function));
        }
        catch
        {
            Debug.Log("Trying to invoke " + function + " but it doesnt seem to exist");
        }
    }

    IEnumerator _InvokeNextFrame(Function function)
    {
        yield return null;
        function();
    }

    #endregion
    void OnTriggerEnter(Collider other)
    {
        // Update clears isColliding every frame, so only the first trigger in a frame is handled.
        if (isColliding)
        {
            return;
        }

        // Checks if player has met condition
        isColliding = true;

        // TURBO
        if (other.gameObject.CompareTag("Turbo") && isLocalPlayer)
        {

            Destroy(other.gameObject); // Destroy the turbo
            turboCount++;
            turboText.text = "Turbo " + turboCount;
            if (!turboAttractSound.isPlaying)
            {
                turboAttractSound.Play();
            }
            hasPlayed = false;

        }


        // WRONGWAY
        else if (other.gameObject.CompareTag("WrongWay"))
        {
        }

        // TERRAIN COLLIDER
        else if (other.gameObject.CompareTag("Terrain"))
        {


            Debug.Log(name + " has entered the TERRAIN");
            // Puts the car back on the nearest track cube.
            transform.position = GetClosestCubeOnTrack(cubesOnTrack).position;


        }
        //	STUCK ON TOP OF AI CARS
        else if (other.gameObject.CompareTag("CarWaypointBased"))
        {

            // The increment sits inside the log string, so the counter only advances because this
            // Debug.Log runs. It logs the value before the increment: the first hit logs 0 and
            // leaves stuckOnAi at 1.
            Debug.Log(name + " is on top of AICAR for " + stuckOnAi++);
            if (stuckOnAi > 4)
            {

                transform.position = GetClosestCubeOnTrack(cubesOnTrack).position;
            }
            transform.position = GetClosestCubeOnTrack(cubesOnTrack).position;
        }

        else if (other.gameObject.CompareTag("Roads"))
        {
            hasExitedRoad = false;
            timeOutTheRoad = 0.0f;
        }

        else if (other.gameObject.CompareTag("Player"))
        {
            transform.position = GetClosestCubeOnTrack(cubesOnTrack).position;
        }

    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("CarWaypointBased"))
        {
            // Leaving the AI car resets the count used at the next landing.
            stuckOnAi = 0;
            Debug.Log(name + " NO LONGER STUCK " + stuckOnAi);

        }
        else if (other.gameObject.CompareTag("Roads"))
        {
            hasExitedRoad = true;
            Debug.Log("Out the road ");
        }

    }
    /// <summary>
    /// Removes the player if the player is offiline.
    /// </summary>
    /// <param name="time">Time.</param>
    void RemovePlayer(float time)
    {
        Invoke("ToRemovePlayer", time);
    }
    /// <summary>
    /// To the remove player.
    /// </summary>
    void ToRemovePlayer()
    {
        storageScript.positionScript.Remove(posScript);

    }

    [Command]
    public void CmdEndGame(string level)
    {
        // Only the results scene is accepted; any other scene name sent by a client is ignored.
        if (level != ResultsSceneName)
        {
            return;
        }
        NetworkManager.singleton.ServerChangeScene(level);
    }

    /// <summary>
    /// Respawn this instance.
    /// </summary>


    void Respawn()
    {
        // Bring this player to it's last position of multiplayer is sutck sometimes
        transform.position = carLastPos;
         


    }


    /// <summary>
    /// Loads the results scene for local.
    /// </summary>
    private void LoadResultsSceneForLocal()
    {

        // Only the owning player sees the results panel.
        if (isLocalPlayer)
        {
            racePanel.SetActive(true);

        }


    }

    /// <summary>
    /// Loads the results scene for clients.
    /// </summary>
    private void LoadResultsSceneForClients()
    {

        racePanel.SetActive(true);
    }


    /// <summary>
    /// Quits the game.
    /// </summary>
    public void QuitGame()
    {
        storageScript = GameObject.Find("RPS_Storage").GetComponent<RPS_Storage>();
        posScript = gameObject.GetComponent<RPS_Position>();
        // Application.Quit does not return early; the lines after it still run, and it is ignored
        // in the editor.
        Application.Quit();

        storageScript.positionScript.Remove(posScript);
        buttonSound.Play();
    }

    #region Network
    void UNetVersion()
    {

    }

    #endregion


}
