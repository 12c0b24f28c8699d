/*
 * Runs the round flow of a game. One second after the scene starts, it resets the camera and round
 * counter, fades a start message in and out, and begins the first round. Each round increments the
 * on-screen counter, spawns a copy of ToupeiraSpawn at spawnPoint, gives its PlayerStateMachine a
 * reference back to this spawner and points the camera at it. EndGame zooms the camera out, fades
 * the screen to black and loads the MainMenu scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG;
using DG.Tweening;
using UnityEngine.UI;
using Cinemachine;

public class ToupeiraSpawner : MonoBehaviour
{
    public Transform spawnPoint; 

    [SerializeField]
    private GameObject ToupeiraSpawn;

    public CinemachineVirtualCamera camera;

    [SerializeField]
    private CinemachineFramingTransposer cameraTransposer;

    List<GameObject> spawnedObjects;

    [SerializeField]
    private Text roundNumber;

    [SerializeField]
    private Text StartGameText;

    [SerializeField]
    private CanvasGroup StartGameTextCG;

    System.Collections.IEnumerator spawnPlayerCo;

    private void SpawnPlayer()
    {
        if (spawnPlayerCo != null)
        {
            StopCoroutine(spawnPlayerCo);
        }
        spawnPlayerCo = spawnPlayer();
        StartCoroutine(spawnPlayerCo);
    }


    System.Collections.IEnumerator spawnPlayer()
    {
        Debug.Log("spawing");
        yield return new WaitForSeconds(1);
    }

    int currentRound = 0;

    /// <summary>
    /// The previous coroutine is stopped first, so a second call within the one-second delay
    /// cancels the pending spawn and only one copy appears per burst of calls.
    /// </summary>
    public void NextRound()
    {
        if (nextRound != null)
        {
            StopCoroutine(nextRound);
        }
        nextRound = nextRoundCo();
        StartCoroutine(nextRound);
    }

    System.Collections.IEnumerator nextRoundCo()
    {
        Debug.Log("Next round");
        currentRound++;
        // The first call after StartGame shows 1, because StartGame resets the counter to 0.
        roundNumber.text = string.Format("{0}", currentRound);

        yield return new WaitForSeconds(1);

        Debug.Log("Spawn player");

        var go = Instantiate(ToupeiraSpawn);
        go.transform.position = spawnPoint.position;
        go.SetActive(true);

        var psm = go.GetComponent<PlayerStateMachine>();
        if (psm != null)
        {
            psm.spawner = this;
        }

        // The camera switches to the new object only after a further 0.2 seconds, so until then it
        // keeps following spawnPoint or the previous target.
        this.Invoke(() =>
        {
            Debug.Log("Camera following player");
            camera.Follow = go.transform;
        }, 0.2f);
    }

    void ClearSpawnedObjects()
    {
        if (spawnedObjects != null)
        {
            foreach (var go in spawnedObjects)
            {

                go.SendMessage("ClearObject");
                Destroy(go, 1);

            }
        }
    }

    void StartGame()
    {
        camera.Follow = spawnPoint;
        currentRound = 0;
        ClearSpawnedObjects();

        StartGameTextCG.alpha = 0;
        
        

        // Timeline: the message fades in over 2 s and holds for 2 s. It then fades out over 1 s
        // while NextRound starts, so the first player appears about 5 s after StartGame.
        var seq = DOTween.Sequence();
        seq.Append(StartGameTextCG.DOFade(1, 2));

        seq.AppendInterval(2);

        seq.OnComplete(() =>
        {
            StartGameTextCG.DOFade(0, 1);
            NextRound();
        });

    }

    public void EndGame()
    {
        StartCoroutine(endGame());
    }

    System.Collections.IEnumerator endGame()
    {
        // Tweens the virtual camera's orthographic lens size to 120 over 0.5 s. The fade to black
        // starts 2 s after EndGame is called.
        DOTween.To(() => camera.m_Lens.OrthographicSize, x => camera.m_Lens.OrthographicSize = x, 120, 0.5f);

        yield return new WaitForSeconds(2);

        DPTransitionManager.Instance.CreateFadeOut(2, Color.black, () =>
        {
            if (cgEndGame != null) 
            {
                cgEndGame.DOFade(1, 1);
            }
            DPLoadScreen.Instance.LoadLevel("MainMenu");
        }, 0.2f);     
    }

    System.Collections.IEnumerator nextRound;
    CanvasGroup cgEndGame;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        yield return new WaitForSeconds(1); //espera os controles serem mandados

        Debug.Log("Starting game...");

        StartGame();
    }

    // Update is called once per frame
    void Update()
    {
        
    }

}
