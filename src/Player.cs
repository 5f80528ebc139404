/*
 * Keeps one side's HP, mana and hand list, and answers turn and mode questions from its
 * RoundControl. InstantiateCard spawns a card under this object at the hand's pose. It then wires
 * the card to this player and board before the card's first ChangeStatus.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class Player : MonoBehaviour
{
    [SerializeField]
    public int playerhp = 50;
    [SerializeField]
    public int mana = 3;
    [SerializeField]
    public RoundControl roundController;
    [SerializeField]
    public GameObject board;
    [SerializeField]
    private GameObject hand;
    [SerializeField]
    public int playerNum;
    [SerializeField]
    private TextMeshPro hpText;
    [SerializeField]
    public ParticleSystem hitParticles;
    [SerializeField]
    public List<GameObject> inHand = new List<GameObject>();
    public int handCards;
    
    // Start is called before the first frame update
    void Start()
    {
        hpText.text = playerhp.ToString();
    }

    public bool MyTurn(){
        return roundController.PlayerTurn == playerNum;
    }

    public Transform ReturnBoard(){
        return board.transform;
    }

    public void InstantiateCard(GameObject card){
        GameObject c = Instantiate(card);
        c.GetComponent<CardStatus>().player = gameObject.transform;
        c.transform.parent = transform;
        c.transform.position = hand.transform.position;
        c.transform.rotation = hand.transform.rotation;
        c.GetComponent<CardStatus>().SetHp();
        c.GetComponent<CardStatus>().board = board;
        // A zero change here fills the card's text with its starting values and adds 0 to the
        // tally.
        c.GetComponent<CardStatus>().ChangeStatus(0, 0, 0);
        inHand.Add(c);
        handCards = inHand.Count;
    }

    public void ChangeHp(int x){
        // Damage to a player counts double in the other side's tally; e.g. x of -5 adds 10.
        if (playerNum == 0) roundController.p2dmg-=x*2; else roundController.p1dmg-=x*2;
        // HP stops at 0, and reaching 0 ends the game through RoundControl.
        playerhp = Mathf.Max(0, playerhp + x);
        hpText.text = playerhp.ToString();
        if (playerhp <= 0) {roundController.GameOver(this.gameObject);}
    }

    public void ChangeMana(int x){
        mana += x;
        // Every mana change refreshes the UI through RoundControl.
        roundController.ChangeUI(gameObject);
    }

    public bool IsBattling(){
        return roundController.battling;
    }

    public bool GetGameMode(){
        return roundController.isDoublePlayer;
    }

    public bool IsPlayer2(){
        return gameObject == roundController.player2;
    }

}
