using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

// Starts a race as the engine would: dotnet run --project start -- [name] [car class 0-2]
string pname = args.Length > 0 ? args[0] : "player";
int pCarIndex = args.Length > 1 ? int.Parse(args[1]) : 1;
int cashBefore = PlayerPrefs.GetInt("CashMoney");

Race.BuildScene();
CarPlayer player = Race.SpawnPlayer(pname, pCarIndex, true);
// The limit is in game seconds. Time.time rises 0.02 per frame, so this runs at most 15000 frames.
Race.Run(300);

Console.WriteLine("Timer: " + GameObject.Find("Canvas/TimerText").GetComponent<Text>().text);
Console.WriteLine("Speed: " + player.GetComponentsInChildren<TextMesh>()[2].text);
Console.WriteLine("Turbo: " + GameObject.Find("Canvas/TurboText").GetComponent<Text>().text);
Console.WriteLine("Race end: " + GameObject.Find("Canvas/RaceEndsText").GetComponent<Text>().text);
for (int i = 0; i < 4; i++)
{
    Console.WriteLine("Pos" + i + ": " + PlayerPrefs.GetString("Pos" + i));
}
Console.WriteLine("Cash: " + cashBefore + " -> " + PlayerPrefs.GetInt("CashMoney"));
Console.WriteLine("Scene: " + NetworkManager.networkSceneName);
