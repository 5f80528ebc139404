/*
 * Holds a card's mana cost, HP and damage, shows them on three text meshes, and removes the card
 * from its board when HP falls to 0 or below. player and board must be set, and HP filled by
 * SetHp, before the first ChangeStatus, as Player.InstantiateCard does.
 */
using UnityEngine;
using TMPro;

public class CardStatus : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro mana;
    [SerializeField]
    private TextMeshPro hp;
    [SerializeField]
    private TextMeshPro dmg;
    [SerializeField]
    private int Mana;
    [SerializeField]
    private int MaxHp;
    private int Hp;
    [SerializeField]
    private int Dmg;
    [SerializeField]
    private int depth = 1;
    public int cardId; //index in cards array in BoardMovement
    public GameObject board;
    public Transform player;

    public int MANA {get {return Mana;}}
    public int HP {get {return Hp;}}
    public int DMG {get {return Dmg;}}
    public int Depth {get {return depth;}}
    void Start()
    {
    }

    public void SetHp(){
        Hp = MaxHp;
    }

    public void ChangeStatus(int m, int h, int d){
        // realDmg is the HP actually lost, e.g. Hp 2 hit for 3 gives 2; a heal gives a negative
        // value, which lowers the tally.
        var realDmg = Mathf.Min(Hp, -h);
        Mana+=m;
        Hp = Mathf.Min(Hp+h, MaxHp);
        Dmg += d;

        mana.text = Mana.ToString();
        hp.text = Hp.ToString();
        dmg.text = Dmg.ToString();
        // Only changes with no mana part are credited to the other player's damage tally.
        if (m==0){
            if (player.GetComponent<Player>().playerNum==0) player.GetComponent<Player>().roundController.p2dmg+=realDmg;
            else player.GetComponent<Player>().roundController.p1dmg+=realDmg;
        }
        if (Hp<=0) board.GetComponent<BoardMovement>().RemoveCard(cardId);
    }
}
