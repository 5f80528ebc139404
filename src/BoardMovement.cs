/*
 * Lays out one player's played cards in a centred row on a board transform and slides them into
 * place. AddCard and RemoveCard keep the cards array packed from index 0 to count and set each
 * card's cardId to its slot. They then recompute slot positions, restart the slide coroutine and
 * refresh MaxDepth. count is the index of the last card, so -1 means an empty board. Card reads
 * MaxDepth to decide which targets can be attacked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BoardMovement : MonoBehaviour
{
    [SerializeField]
    private Transform Board;
    [SerializeField]
    public GameObject[] cards = new GameObject[10] {null, null, null, null, null, null, null, null, null, null};
    [SerializeField]
    private Vector3[] cardsPos = new Vector3[10] {new Vector3(),new Vector3(),new Vector3(),new Vector3(),new Vector3(),new Vector3(),new Vector3(),
                                                new Vector3(),new Vector3(),new Vector3()};
    [SerializeField]
    private GameObject player;
    private int maxDepth = 1;
    private float radius = 1.6f;
    [SerializeField]
    public int count = -1;
    private float moveTime = 0.1f;
    private Coroutine moving;
    public int MaxDepth{ get {return maxDepth;}}

    public void AddCard(GameObject card){
        count += 1;
        calcPos();
        cards[count] = card;
        cards[count].transform.parent = Board;
        cards[count].GetComponent<CardStatus>().cardId = count;
        // The new card is placed straight on its slot, so only the cards already on the board
        // visibly slide to their new positions.
        cards[count].transform.localPosition = cardsPos[count];
        // A move still running would go on from its old start positions, so the new one replaces it.
        if (moving != null) StopCoroutine(moving);
        moving = StartCoroutine(MoveCards());
        FindMaxDepth();
    }

    public void RemoveCard(int cardid){
        if (cardid<0 || cardid>count) return;
        Destroy(cards[cardid]);
        // Every later card shifts down one index to keep the array packed; e.g. removing slot 1 of
        // slots 0 to 3 moves cards 2 and 3 to slots 1 and 2 and sets their cardId to match.
        for (int i = cardid; i<=count-1; i++){
            cards[i] = cards[i+1];
            cards[i].GetComponent<CardStatus>().cardId = i;
        }
        cards[count] = null;
        count -=1;
        calcPos();
        if (moving != null) StopCoroutine(moving);
        moving = StartCoroutine(MoveCards());
        FindMaxDepth();
    }

    void calcPos(){
        // Centres the row: with count 2 and radius 1.6, slots land at -3.2, 0 and 3.2.
        float startx = -count * radius;
        for (int i = 0; i<=count;i++){
            cardsPos[i] = new Vector3(startx, 0, 0);
            startx = startx + 2*radius;
        }
        for (int i = count+1; i<10;i++){
            cardsPos[i] = new Vector3(0, 0, 0);
        }
    }

    IEnumerator MoveCards(){
        Vector3[] startPoses = new Vector3[10];
        for (int i = 0; i<=count;i++){
            startPoses[i] = cards[i].transform.localPosition;
        }
        float percent = 0;
        while (percent<1){
            for (int i = 0; i<=count; i++){
                cards[i].transform.localPosition = Vector3.Lerp(startPoses[i], cardsPos[i], percent);
            }
            // With moveTime 0.1 the slide takes about a tenth of a second at any frame rate.
            percent += Time.deltaTime/moveTime;
            yield return new WaitForEndOfFrame();
        }
        // The loop exits before applying its final step, so this snaps to the exact slots.
        for (int i = 0; i<=count; i++) cards[i].transform.localPosition = cardsPos[i];
    }

    public void DmgAllCards(int dmg){
        player.GetComponent<Player>().ChangeHp(dmg);
        // Walks from the last card down because ChangeStatus can remove a card at 0 HP, which
        // shifts only the cards above it, and those have already been hit.
        for(int j = count; j>=0;j--){
            cards[j].GetComponent<CardStatus>().ChangeStatus(0, dmg, 0);
        }
    }

    public void HitAllCards(){
        player.GetComponent<Player>().hitParticles.Play();
        for(int j = count; j>=0;j--){
            cards[j].GetComponent<Card>().hitParticles.Play();
        }
    }

    public void FindMaxDepth(){
        // An empty board leaves MaxDepth at 0, which Card.Attackable treats as leaving the owning
        // player open to attack.
        maxDepth = 0;
        for(int i = 0; i<=count; i++){
            maxDepth = Mathf.Max(maxDepth, cards[i].GetComponent<CardStatus>().Depth);
        }
    }
}
