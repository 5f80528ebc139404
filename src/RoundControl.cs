/*
 * Runs a two-player card match in two phases: a card-type selection screen, then timed battle
 * turns. Confirm builds each player's draw pile from four chosen types through FillCardList.
 * StartBattle then deals the opening hands, and SwitchPlayer passes the turn, raising mana,
 * drawing a card and raising onSwitchPlayer. The instance is published in the static current
 * field, and the turn index, mana and pile lists are state shared by the selection, turn and bot
 * code. In single-player mode player 2's types are preset, the camera stays on player 1, SimpleBot
 * plays player 2's turns, and GameOver writes a reward value to a text file before showing the
 * winner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using Cinemachine;
using System.IO;

public class RoundControl : MonoBehaviour
{
    /// <summary>
    /// SwitchPlayer raises this with the transform of the player whose turn is starting.
    /// </summary>
    public event Action<Transform> onSwitchPlayer;

    [SerializeField] public bool isDoublePlayer = true;
    [SerializeField] GameObject board1,
                                board2;
    [SerializeField] GameObject hand1,
                                hand2;
    [SerializeField] CinemachineVirtualCamera P1, P2;
    [SerializeField] List<GameObject> P1cards = new List<GameObject>();
    [SerializeField] List<GameObject> P2cards = new List<GameObject>();
    [SerializeField] List<GameObject> P1CARDS = new List<GameObject>();
    [SerializeField] List<GameObject> P2CARDS = new List<GameObject>();
    /// <summary>
    /// Each player's mana cap, which the player is refilled to at the start of their turn;
    /// SwitchPlayer raises it by one up to 10, and Start swaps the opening values in single-player
    /// mode.
    /// </summary>
    private int P1mana = 3;
    private int P2mana = 2;
    private bool p1Choose = true;


    [SerializeField] public GameObject player1;
    [SerializeField] GameObject player1Obj;
    [SerializeField] public GameObject player2;
    [SerializeField] GameObject player2Obj;
    [SerializeField] TextMeshProUGUI manaUI, 
                                    hpUI, 
                                    playerName;
    [SerializeField] GameObject endingCanvas;
    [SerializeField] GameObject battleCanvas;
    [SerializeField] GameObject chooseCardCanvas;
    [SerializeField] GameObject optionsCanvas;
    [SerializeField] TextMeshProUGUI winnerText;
    [SerializeField] GameObject manaCard;
    [SerializeField] TextMeshProUGUI choosingPlayerText;
    /// <summary>
    /// Sizes the per-type arrays: each index 0 to 5 is one card type, shared by SelectType,
    /// buttons, typeNum (copies per pile) and typeObj (the card prefab).
    /// </summary>
    [SerializeField] static int troopNum = 6;
    [SerializeField] GameObject[] buttons = new GameObject[troopNum];
    [SerializeField] int[] typeNum = new int[troopNum];
    [SerializeField] GameObject[] typeObj = new GameObject[troopNum];
    /// <summary>
    /// Which types the choosing player has picked; selectedCount tracks how many are true and
    /// SelectType caps it at 4.
    /// </summary>
    private bool[] selectedTypes = new bool[troopNum];

    public bool battling;
    /// <summary>
    /// Time.time when the current turn began; Update ends the turn once 50 seconds have passed.
    /// </summary>
    private float timeStamp;
    private bool movingOptions;
    /// <summary>
    /// Page index of the options carousel, kept between 0 and 3 by Left and Right.
    /// </summary>
    private int optionsPos;
    private int selectedCount;
    public static RoundControl current;
    private int playerTurn; // 0 for player 1, 1 for player 2
    public int PlayerTurn { get { return playerTurn; } }
    public int p1dmg = 0;
    public int p2dmg = 0;
    // Start is called before the first frame update
    void Start()
    {
        if(!isDoublePlayer)
        {
            P2mana = 3;
            P1mana = 2;
        }
        // Player 1's pile is emptied so that it holds only the types chosen on the selection
        // screen.
        P1cards.Clear();
        // P2cards now refers to the same list object as P2CARDS, so entries already in P2CARDS
        // stay in player 2's pile and FillCardList adds to them.
        P2cards = P2CARDS;
        
        // SwitchPlayer raises onSwitchPlayer through current, so current must be set before any
        // turn switch.
        current = this;
        battling = false;
        p1Choose = true;

        P1.enabled = true;
        P2.enabled = false;

        choosingPlayerText.text = player1.name;

        endingCanvas.SetActive(false);
        battleCanvas.SetActive(false);
        chooseCardCanvas.SetActive(true);
        
        // Clears the selections and button colors; selectedCount starts at its default of 0.
        ResetSelectedTypes();
    }

    private void StartBattle()
    {
        chooseCardCanvas.SetActive(false);
        //Player one start turn
        battleCanvas.SetActive(true);
        timeStamp = Time.time;
        battling = true;

        player1.SetActive(true);
        player2.SetActive(true);

        player1.GetComponent<Player>().mana = P1mana;
        player2.GetComponent<Player>().mana = P2mana;

        ChangeUI(player1);

       

        // The opening hands are dealt in a coroutine, so battling is already true while the cards
        // arrive.
        StartCoroutine(StartingGame());
    }

    // Update is called once per frame
    void Update()
    {
        //Escape to return to main menu
        if (Input.GetKeyDown("escape"))
        {
            Return();
        }

        // The turn timer only runs during battle, not during selection and not after GameOver.
        if (!battling)
        {
            return;
        }
        // SwitchPlayer resets timeStamp, so this fires once per turn that runs past 50 seconds.
        if (Time.time - timeStamp > 50.0f)
        {
            SwitchPlayer();
        }
    }
    IEnumerator StartingGame()
    {
        
            manaUI.text = "Mana " + player1.GetComponent<Player>().mana.ToString();
            hpUI.text = "HP " + player1.GetComponent<Player>().playerhp.ToString();
            // Give both player 4 cards
            for (int i = 0; i < 4; i++)
            {
                GiveCard(player1);
                GiveCard(player2);
                // Cards alternate between the players, one pair every half second, so dealing
                // takes about two seconds.
                yield return new WaitForSeconds(0.5f);
            }

            //Give one mana card to player 2
            player2.GetComponent<Player>().InstantiateCard(manaCard);
       
    }

    public void SwitchPlayer()
    {
        // Switch camera, +1 maximum mana, give card, activate cards
        timeStamp = Time.time;
        // Two-player mode flips which virtual camera is enabled, while single-player mode keeps
        // player 1's camera.
        if(isDoublePlayer)
        {
            P1.enabled = !P1.enabled;
            P2.enabled = !P2.enabled;

        }
        else
        {
            P1.enabled = true;
            P2.enabled = false;
        }
        

        // Toggles between 0 and 1.
        playerTurn = (playerTurn + 1) % 2;

        GameObject activePlayer;
        int mana;
        if (playerTurn == 0)
        {
            activePlayer = player1;
            // Example: a cap of 3 becomes 4 on player 1's next turn; once it reaches 10 it stays
            // at 10.
            P1mana = Mathf.Min(P1mana + 1, 10);
            mana = P1mana;
        }
        else
        {
            activePlayer = player2;
            P2mana = Mathf.Min(P2mana + 1, 10);
            mana = P2mana;
        }
        activePlayer.GetComponent<Player>().mana = mana;
        
        // No card is drawn while the hand already holds 7 or more.
        if (activePlayer.GetComponent<Player>().handCards < 7)
        {
            GiveCard(activePlayer);
        }


        current.onSwitchPlayer(activePlayer.transform);

        ChangeUI(activePlayer);

        
        //AI
        if (playerTurn == 1 && !isDoublePlayer)
        {
            // The bot does not call SwitchPlayer itself, so its turn ends on the 50-second timer
            // in Update unless SwitchPlayer is called elsewhere.
            StartCoroutine(SimpleBot(1));
        }


    }

    /// <summary>
    /// In-place Fisher–Yates shuffle: each position, from the last one down, swaps with a random
    /// index at or below it. Each call creates a new System.Random.
    /// </summary>
    private void Shuffle<T>(T[] array)
    {
        var random = new System.Random();
        for (int i = array.Length - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            T temp = array[i];
            array[i] = array[j];
            array[j] = temp;
        }
    }

    

    /// <summary>
    /// Plays one bot turn for player index 0 or 1. It first moves each affordable hand card to the
    /// board while the board holds fewer than 6 cards, then tries attacker and target pairs in
    /// random order.
    /// </summary>
    IEnumerator SimpleBot(int activeplayer)
    {
        yield return new WaitForSeconds(0.3f);
        int count = 0;
        //summon random card
        Player playerScript;
        GameObject board, enemyBoard, enemyPlayerObj;
        if (activeplayer == 0)
        {
            playerScript = player1.GetComponent<Player>();
            board = board1;
            enemyBoard = board2;
            enemyPlayerObj = player2Obj;
        }
        else
        {
            playerScript = player2.GetComponent<Player>();
            board = board2;
            enemyBoard = board1;
            enemyPlayerObj = player1Obj;
        }
        for(int i = 0; i < 7; i++)
        {
            // Each card played shifts the rest of the hand down one place.
            int handIndex = i - count;
            //If (container exists by storing the card) and mana is enough to summon and the size of board is smaller than 6 
            if(handIndex < playerScript.inHand.Count && 
               playerScript.mana - playerScript.inHand[handIndex].GetComponent<CardStatus>().MANA >= 0 &&
               board.GetComponent<BoardMovement>().count < 6)
            {
                playerScript.inHand[handIndex].GetComponent<Card>().ToBoard();
                count++;
                yield return new WaitForSeconds(0.5f);
            }
        }

        count = 0;
        // attack player/ minion with card
        var selectableList = Enumerable.Range(7, 63).ToArray();
        Shuffle(selectableList);
        foreach (var s in selectableList)
        {
            int i = s - 7;
            int a = i / 8;
            int j = i % 8;
            //if hits enemy
            if (j == 7)
            {
                // An attack needs a card in slot a that has an action left and a target that
                // Attackable accepts.
                if (board.GetComponent<BoardMovement>().cards[a] != null &&
                       board.GetComponent<BoardMovement>().cards[a].GetComponent<Card>().actions > 0 &&
                       board.GetComponent<BoardMovement>().cards[a].GetComponent<Card>().Attackable(enemyPlayerObj.transform))
                {
                    board.GetComponent<BoardMovement>().cards[a].GetComponent<Card>().StartAttack(enemyPlayerObj.transform);
                    count++;

                    // Each attack is followed by a one-second pause.
                    yield return new WaitForSeconds(1f);

                }
            }

            //if card is present and has action available and lists are valid
            else if (board.GetComponent<BoardMovement>().cards[a] != null && enemyBoard.GetComponent<BoardMovement>().cards[j] != null &&
                board.GetComponent<BoardMovement>().cards[a].GetComponent<Card>().actions > 0 &&
                board.GetComponent<BoardMovement>().cards[a].GetComponent<Card>().Attackable(enemyBoard.GetComponent<BoardMovement>().cards[j].transform))
            {
                board.GetComponent<BoardMovement>().cards[a].GetComponent<Card>().StartAttack(enemyBoard.GetComponent<BoardMovement>().cards[j].transform);
                count++;

                yield return new WaitForSeconds(1f);
            }
        }
    }
    /// <summary>
    /// Draws one random card from the player's pile. Random.Range with int arguments excludes the
    /// upper bound, so rand is a valid index whenever the pile is non-empty. The entry is removed
    /// even when it is null. On an empty pile the indexing throws, the empty catch swallows it, and
    /// no card is given.
    /// </summary>
    void GiveCard(GameObject activePlayer)
    {
        try
        {
            // Any object other than player1 draws from player 2's pile.
            if (activePlayer == player1)
            {
                int rand = UnityEngine.Random.Range(0, P1cards.Count);
                if (P1cards[rand] != null)
                {
                    activePlayer.GetComponent<Player>().InstantiateCard(P1cards[rand]);
                }
                P1cards.RemoveAt(rand);
            }
            else
            {
                int rand = UnityEngine.Random.Range(0, P2cards.Count);
                if (P2cards[rand] != null)
                {
                    activePlayer.GetComponent<Player>().InstantiateCard(P2cards[rand]);
                }
                P2cards.RemoveAt(rand);
            }
        }
        catch(Exception)
        {
        }
    }

    public void ChangeUI(GameObject activePlayer)
    {
        // In single-player mode the HUD always shows player 1's mana and HP, whichever player is
        // passed in.
        if(!isDoublePlayer)
        {
            activePlayer = player1;
        }
        manaUI.text = "Mana " + activePlayer.GetComponent<Player>().mana.ToString();
        hpUI.text = "HP " + activePlayer.GetComponent<Player>().playerhp.ToString();

        
        playerName.text = activePlayer.name;
    }

    public void GameOver(GameObject loser)
    {
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory("C:/Users/DevUser/Card_DQN");
        GameObject winner;
        // The result file is overwritten on every call: it gets -100 when player 1 wins and 100
        // when player 2 wins.
        if(loser != player1)
        {
            winner = player1;
            using (StreamWriter writer = new StreamWriter("C:/Users/DevUser/Card_DQN/reward.txt"))
            {
                writer.WriteLine(-100);
            }
            
        }
        else
        {
            winner = player2;
            using (StreamWriter writer = new StreamWriter("C:/Users/DevUser/Card_DQN/reward.txt"))
            {
                writer.WriteLine(100);
            }
            
        }

        // Stops the turn timer in Update.
        battling = false;

        endingCanvas.SetActive(true);

        winnerText.text = winner.name + " Wins";
    }

    #region ChooseCard
    public void Left()
    {
        // Ignored while a slide is running or when already on the first page.
        if (movingOptions || optionsPos <= 0)
            return;
        optionsPos--;
        // Each page step slides the options panel 250 units over 0.3 seconds; going left moves the
        // panel right.
        StartCoroutine(MoveOptions(250, 0.3f));
    }

    public void Right()
    {
        if (movingOptions || optionsPos >= 3)
            return;
        optionsPos++;
        StartCoroutine(MoveOptions(-250, 0.3f));
    }



    public void Confirm()
    {
        // SelectType caps the selections at 4, so this requires exactly four types.
        if (selectedCount < 4)
            return;

        if (p1Choose)
        {
            p1Choose = false;
            choosingPlayerText.text = player2.name;


            // Player 1's pile is filled before the selection is reset for player 2.
            FillCardList(player1);
            ResetSelectedTypes();
            selectedCount = 0;


            optionsPos = 0;
            optionsCanvas.transform.localPosition = new Vector3(0, 0, 0);
            
            if (!isDoublePlayer)
            {
                // The bot's player 2 pile uses types 1, 2, 4 and 5, set directly because
                // FillCardList reads only selectedTypes.
                selectedTypes[1] = true;
                selectedTypes[2] = true;
                selectedTypes[4] = true;
                selectedTypes[5] = true;
                FillCardList(player2);
                StartBattle();
            }
        }
        else
        {
            // The second confirm fills player 2's pile from player 2's own picks and then starts
            // the battle.
            FillCardList(player2);

            StartBattle();
        }
    }

    private void FillCardList(GameObject activePlayer)
    {
        // Adds typeNum[i] copies of the prefab typeObj[i] for each selected type. Example: four
        // types with a typeNum of 5 each give 20 entries.
        for (int i = 0; i < selectedTypes.Length; i++)
        {
            if (selectedTypes[i])
            {
                for (int j = 0; j < typeNum[i]; j++)
                {
                    if (activePlayer == player1)
                    {
                        P1cards.Add(typeObj[i]);
                    }
                    else
                    {
                        P2cards.Add(typeObj[i]);
                    }
                }
            }
        }
    }

    IEnumerator MoveOptions(float d, float t)
    {
        // Left and Right ignore input while this flag is set.
        movingOptions = true;
        Vector3 startPos = optionsCanvas.transform.localPosition;
        Vector3 targetPos = optionsCanvas.transform.localPosition + new Vector3(d, 0, 0);
        float percent = 0;
        while (percent < 1)
        {
            optionsCanvas.transform.localPosition = Vector3.Lerp(startPos, targetPos, percent);
            // percent grows by each frame's share of t, so the slide takes about t seconds at any
            // frame rate.
            percent += Time.deltaTime / t;
            yield return new WaitForEndOfFrame();
        }
        // The loop can stop short of 1, so the panel is placed exactly on the target at the end.
        optionsCanvas.transform.localPosition = Vector3.Lerp(startPos, targetPos, 1);
        movingOptions = false;

    }

    public void SelectType(int type)
    {
        // A new pick is refused once 4 are selected, but deselecting is always allowed; selected
        // buttons turn cyan and cleared ones white.
        if (!selectedTypes[type])// select it
        {
            if (selectedCount >= 4)
                return;

            selectedCount++;
            buttons[type].GetComponent<UnityEngine.UI.Image>().color = Color.cyan;
        }
        else // deselect it
        {
            selectedCount--;
            buttons[type].GetComponent<UnityEngine.UI.Image>().color = Color.white;
        }
        selectedTypes[type] = !selectedTypes[type];

    }

    /// <summary>
    /// Clears every type and whitens its button but leaves selectedCount alone, so callers reset
    /// the count themselves.
    /// </summary>
    private void ResetSelectedTypes()
    {
        for (int i = 0; i < selectedTypes.Length; i++)
        {
            selectedTypes[i] = false;
            buttons[i].GetComponent<UnityEngine.UI.Image>().color = Color.white;
        }
    }
    #endregion


    public void Return()
    {
        // Update calls this whenever Escape is pressed, including in the middle of a battle.
        SceneManager.LoadScene("StartMenu");
    }
}
