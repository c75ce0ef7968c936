/*
 * Handles matchmaking and the match start through Photon. In the lobby it either joins the room
 * named by the friend password or joins a random room whose isLock property is false. If the join
 * fails, it creates a two-player room instead. Joining spawns the local StickMan over the network.
 * When the room holds two players, time freezes for a one-second Ready, then Go appears and play
 * resumes. Losing the opponent or the connection jumps to the end scene with fixed scores.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class OnlineScript : Photon.PunBehaviour
{
    bool AlreadyStart;
    public GameObject Ready;
    public GameObject Go;
    public GameObject ByeByeButton;
    public Text HowMany;
    public Text HowManyCha;
    bool isLock;
    // Use this for initialization
    void Start()
    {
        //Photonサーバへ接続
        //引数でバージョンが違うプレイヤー同士の接続を制御する
        PhotonNetwork.ConnectUsingSettings("0.1");
        PhotonNetwork.logLevel = PhotonLogLevel.Full;
    }

    void OnGUI()
    {
        //デバック用ラベル表示
        GUILayout.Label(PhotonNetwork.connectionStateDetailed.ToString());
    }

    //ロビーへの入室（ルーム作成用）
    public override void OnJoinedLobby()
    {

        if (GameStartScript.isPassword)
        {
            PhotonNetwork.JoinRoom(GameStartScript.Password);
        }
        else
        {
            // Random matchmaking only matches rooms whose isLock is false, which keeps password
            // rooms (isLock true) out of it. The 0 places no limit on the room's player count.
            Hashtable cp = new Hashtable();
            cp.Add("isLock", false);
            PhotonNetwork.JoinRandomRoom(cp, 0);
        }
    }

    public void RandomEnter()
    {

    }

    public override void OnPhotonJoinRoomFailed (object[] codeAndMsg)
    {
        RoomOptions options = new RoomOptions();
        options.isOpen = true;
        options.MaxPlayers = 2;
        options.customRoomProperties = new Hashtable() { { "isLock", true } };
        // Listing isLock as a lobby property makes it visible to the random-join filter.
        options.customRoomPropertiesForLobby = new string[] { "isLock" };


        // When the named room cannot be joined, the first friend creates it under the password,
        // and the second friend then joins it.
        PhotonNetwork.CreateRoom(GameStartScript.Password, options, null);
    }

    public override void OnPhotonRandomJoinFailed (object[] codeAndMsg)
    {
        RoomOptions options = new RoomOptions();
        options.isOpen = true;
        options.MaxPlayers = 2;
        options.customRoomProperties = new Hashtable() { { "isLock", false } };
        options.customRoomPropertiesForLobby = new string[] { "isLock" };

        PhotonNetwork.CreateRoom(null, options, null);
    }

    void clientErrorReturn()
    {
        // The opponent left, so the match is recorded as a 5 to 0 win, which the end scene reads
        // as a victory.
        GameJudgeScript.MyHitCount = 5;
        GameJudgeScript.EnemyHitCount = 0;
        SceneManager.LoadScene("EndScene");
    }

    void connectionErrorReturn()
    {
        // Our own connection failed, so the match is recorded as a 0 to 5 loss.
        GameJudgeScript.MyHitCount = 0;
        GameJudgeScript.EnemyHitCount = 5;
        SceneManager.LoadScene("EndScene");
    }

    public void OnPhotonPlayerConnected()
    {
    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        clientErrorReturn();
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        connectionErrorReturn();
    }

    public void ByeBye()
    {
        PhotonNetwork.Disconnect();
        GameStartScript.Password = "";
        GameStartScript.isPassword = false;
        SceneManager.LoadScene("TitleScene");
    }

    // Update is called once per frame
    void Update()
    {
        HowMany.text = PhotonNetwork.countOfPlayers.ToString();
        

        // AlreadyStart keeps the countdown from restarting on later frames, since the room stays
        // at two players.
        if (PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount == 2 && !AlreadyStart)
        {
            Time.timeScale = 0f;

            AlreadyStart = true;
            Ready.SetActive(true);
            HowManyCha.enabled = false;
            HowMany.enabled = false;
            ByeByeButton.SetActive(false);
            StartCoroutine("GameStart");
        }
    }

    IEnumerator GameStart()
    {
        // The wait is real-time because timeScale was set to zero just before this coroutine
        // started.
        yield return new WaitForSecondsRealtime(1f);

        Ready.SetActive(false);
        Go.SetActive(true);
        Time.timeScale = 1f;

        Invoke("DeleteGo", 1f);
    }
    void DeleteGo()
    {
        Go.SetActive(false);
    }

    public override void OnJoinedRoom()
    {
        Vector3 SpawnPosition = new Vector3(Random.Range(-2,2),2,0);

        PhotonNetwork.Instantiate("StickMan", SpawnPosition, Quaternion.identity, 0);
    }


}
