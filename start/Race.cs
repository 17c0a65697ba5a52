using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.Vehicles.Car;

/// <summary>
/// Does the engine's part for the race: lays the scene out as the scene file would, spawns a player
/// as its prefab and the network layer would, and drives the cars as their controls and AI would.
/// </summary>
public static class Race
{
    public const int Laps = 2;
    const float Radius = 150, CruisingSpeed = 30, Throttle = 5, HoldX = 0.5f;
    static readonly float[] aiSpeeds = { 24, 21, 18 };

    public static Transform[] cubes;
    static GameObject[] comps;
    static readonly Dictionary<Transform, int> nextCubes = new Dictionary<Transform, int>();
    static float releaseX;

    public static void BuildScene()
    {
        Engine.LoadEmptyScene();
        nextCubes.Clear();
        releaseX = 0;
        GameObject canvas = new GameObject("Canvas");
        foreach (string text in new[] { "CashText", "TimerText", "TurboText", "RaceEndsText" })
        {
            Child(canvas, text).AddComponent<Text>();
        }
        Child(canvas, "WrongWayImage").AddComponent<Image>();
        GameObject panel = Child(canvas, "RaceResultsPanel");
        for (int i = 1; i <= 4; i++)
        {
            Child(Child(panel, "ButtonForPos" + i), "Text").AddComponent<Text>();
        }
        foreach (string sound in new[] { "TurboSound", "ButtonSound", "TurboAttractSound" })
        {
            new GameObject(sound).AddComponent<AudioSource>();
        }
        // A closed loop of 20 cubes; cube 0 is the start and finish line.
        cubes = Enumerable.Range(0, 20).Select(i => new GameObject("Cube" + i).transform).ToArray();
        for (int i = 0; i < cubes.Length; i++)
        {
            double angle = 2 * Math.PI * i / cubes.Length;
            cubes[i].position = new Vector3(Radius * (float)Math.Sin(angle), 0, Radius * (float)Math.Cos(angle));
        }
        RPS_Storage storage = new GameObject("RPS_Storage").AddComponent<RPS_Storage>();
        storage.checkpoints = cubes;
        storage.laps = Laps;
        new GameObject("Manager").AddComponent<Manager>();
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        comps = new GameObject[aiSpeeds.Length];
        for (int i = 0; i < comps.Length; i++)
        {
            comps[i] = Racer(new GameObject("Comp" + (i + 1)));
            comps[i].tag = "CarWaypointBased";
        }
        GameObject turbo = new GameObject("Turbo") { tag = "Turbo" };
        turbo.AddComponent<Collider>();
        turbo.transform.position = cubes[5].position;
    }

    public static CarPlayer SpawnPlayer(string pname, int pCarIndex, bool isLocalPlayer)
    {
        GameObject car = new GameObject("Player") { tag = "Player" };
        CarPlayer player = car.AddComponent<CarPlayer>();
        Racer(car);
        car.AddComponent<Rigidbody>().mass = 1500;
        car.AddComponent<CarController>();
        for (int i = 0; i < 2; i++)
        {
            Child(car, "Camera" + i).AddComponent<Camera>().enabled = false;
        }
        // The name tag is the first, the speed the third.
        foreach (string text in new[] { "NameTag", "ClassText", "SpeedText" })
        {
            Child(car, text).AddComponent<TextMesh>();
        }
        player.carFollowPlane = Child(car, "CarFollowPlane");
        player.carFollowPlane.AddComponent<Renderer>();
        player.turboFlare = Child(car, "TurboFlare");
        player.carsChosen = Enumerable.Range(0, 3).Select(i => Child(car, "CarModel" + i)).ToArray();
        foreach (GameObject model in player.carsChosen)
        {
            model.SetActive(false);
        }
        player.cubesOnTrack = cubes;
        NetworkServer.connections.Add(new NetworkConnection());
        player.pname = pname;
        player.pCarIndex = pCarIndex;
        player.isLocalPlayer = isLocalPlayer;
        if (isLocalPlayer)
        {
            player.OnStartLocalPlayer();
        }
        return player;
    }

    /// <summary>
    /// Runs frames until the server changes scene, the player quits or the time limit passes.
    /// </summary>
    public static void Run(float timeLimit)
    {
        while (NetworkManager.networkSceneName == "" && !Application.isQuitting && Time.time < timeLimit)
        {
            Step();
        }
    }

    /// <summary>
    /// Drives the cars, then runs one frame of the engine.
    /// </summary>
    public static void Step()
    {
        float step = Time.fixedDeltaTime;
        for (int i = 0; i < comps.Length; i++)
        {
            if (comps[i].activeInHierarchy)
            {
                Transform comp = comps[i].transform;
                comp.position += Heading(comp, aiSpeeds[i] * step) * aiSpeeds[i] * step;
            }
        }
        GameObject turbo = GameObject.Find("Turbo");
        foreach (CarPlayer player in UnityEngine.Object.FindObjectsOfType<CarPlayer>())
        {
            // Steering turns the velocity toward the next cube; the throttle works up to cruising speed.
            Rigidbody body = player.GetComponent<Rigidbody>();
            float speed = body.velocity.magnitude;
            Vector3 heading = Heading(player.transform, speed * step);
            body.velocity = heading * speed;
            if (speed < CruisingSpeed)
            {
                body.AddForce(heading * body.mass * Throttle);
            }
            foreach (Camera camera in player.GetComponentsInChildren<Camera>())
            {
                camera.transform.forward = heading;
            }
            // The physics engine's trigger, then the player's thumb on X for a moment.
            if (turbo != null && (turbo.transform.position - player.transform.position).magnitude < 2)
            {
                player.gameObject.SendMessage("OnTriggerEnter", turbo.GetComponent<Collider>());
                releaseX = Time.time + HoldX;
            }
        }
        Input.SetKey(KeyCode.X, Time.time < releaseX);
        Engine.Frame();
    }

    // The direction to the car's next cube, which moves on once the car is within this frame's step of it.
    static Vector3 Heading(Transform car, float step)
    {
        int next = nextCubes.GetValueOrDefault(car, 1);
        if ((cubes[next].position - car.position).magnitude <= Math.Max(step, 0.1f))
        {
            next = (next + 1) % cubes.Length;
        }
        nextCubes[car] = next;
        return (cubes[next].position - car.position).normalized;
    }

    // A racing car on the start line, as the AI cars and the player's prefab have it.
    static GameObject Racer(GameObject car)
    {
        car.AddComponent<Car>();
        car.AddComponent<RPS_Position>();
        car.AddComponent<RPS_Lap>();
        car.AddComponent<Collider>();
        // Side by side: each car stands one slot further out than the one before.
        car.transform.position = cubes[0].position + new Vector3(0, 0, 2 * nextCubes.Count);
        nextCubes[car.transform] = 1;
        return car;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }
}
