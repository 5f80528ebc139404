/*
 * Drives one card from hand to board and through combat, reading mouse input only while its owner
 * is battling and it is that owner's turn. In hand, a hovered card can be armed and then played by
 * clicking empty space, which pays its mana and hands it to the owner's BoardMovement. On the
 * board, an armed card with an action turns toward a target and starts a coroutine for its type.
 * That coroutine plays effects, then applies damage or healing through CardStatus and Player.
 * Actions are refilled through RoundControl's switch-player event, and isAttacking blocks board
 * input until a coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Card : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private Transform p1; // These two points are the area in which cards stop
    [SerializeField]
    private Transform p2;
    [SerializeField]
    private GameObject light;
    [SerializeField]
    public ParticleSystem hitParticles;
    [SerializeField]
    public ParticleSystem healParticles;
    [SerializeField]
    private ParticleSystem rifleShots;
    [SerializeField]
    private ParticleSystem gunFire;
    [SerializeField]
    private bool isMana;
    /// <summary>
    /// Holds across frames: one click arms the card and a later click chooses where it goes or what
    /// it hits.
    /// </summary>
    private bool selected;
    private bool onBoard;
    [SerializeField]
    private float speed = 35f;
    [SerializeField]
    private float attackTime = 0.3f;
    [SerializeField]
    private float rotTime = 0.1f;
    private Quaternion initialRot;
    private bool isAttacking;
    public Transform boardPos;
    private Transform player;
    [SerializeField]
    public string type = "plain";
    /// <summary>
    /// Counts the attacks left this turn; the light child is on exactly when this is above zero
    /// after ResetActions or ChangeActions.
    /// </summary>
    public int actions;
    public Transform Player { get { return player;}}
    public bool OnBoard { get {return onBoard;}}

    void Start()
    {
        // Relies on the card being parented to its Player before its first frame, as
        // Player.InstantiateCard does.
        player = transform.parent;
        boardPos = player.GetComponent<Player>().ReturnBoard();
        animator = GetComponent<Animator>();
        initialRot = transform.rotation;
        // Subscribed here and removed in OnDestroy, so a destroyed card is no longer called at a
        // turn switch.
        RoundControl.current.onSwitchPlayer += ResetActions;
        light.SetActive(false);
    }
    
    void OnDestroy()
    {
        RoundControl.current.onSwitchPlayer -= ResetActions;
    }

    void Update()
    {
        if (!player.GetComponent<Player>().IsBattling()) return;
        // Cards not yet played keep sliding toward the stopping area, even during the other
        // player's turn.
        if (!onBoard) MoveToEnd(Time.deltaTime);
        if (!player.GetComponent<Player>().MyTurn()) {
            if (onBoard) transform.localRotation = Quaternion.Euler(0, 180, 0);
            return;
        }
        else{
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            InHandInputs(ray);
            OnBoardInputs(ray);
        }
    }

    void ResetActions(Transform activePlayer){
        // Only this owner's board cards get an action when their owner becomes active; every other
        // card loses its light.
        if(!onBoard || activePlayer != player){ 
            light.SetActive(false);
            return;
        }
        actions = 1;
        if (actions>0) light.SetActive(true);
        else light.SetActive(false);
    }

    void ChangeActions(int x){
        actions+=x;
        if (actions>0) light.SetActive(true);
        else light.SetActive(false);
    }

    void InHandInputs(Ray ray){
        if (onBoard) return;
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo)){   
            // Hovering sets the Selected animator flag; a left click also arms the card for
            // playing.
            if (hitInfo.transform == transform) {
                HoverCard();
                if (Input.GetMouseButtonDown(0)){
                    selected = true;
                    ClickCard();
                }
            }
            else{
                ExitCard();
                if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) {
                    selected = false;    
                    UnclickCard(); 
                }
            }
        }
        else{ 
            ExitCard();
            // A left click where the ray hits no collider is what plays an armed card.
            var playerMana = player.GetComponent<Player>().mana;
            var mana = GetComponent<CardStatus>().MANA;
            if (Input.GetMouseButtonDown(0) && selected) {
                // count below 6 lets a play happen with at most six cards on the board, so the
                // board holds at most seven; e.g. count 5 becomes 6 in AddCard.
                if (playerMana - mana>=0 && boardPos.GetComponent<BoardMovement>().count<6){
                     ToBoard();
                }
                else{
                    selected = false;
                    UnclickCard();
                }
            }
            // After a successful ToBoard, selected is already false, so the same left click also
            // clears the Clicked flag here.
            if ((Input.GetMouseButtonDown(0) && !selected) || Input.GetMouseButtonDown(1)) {selected = false; UnclickCard();}
        }
    }

    void OnBoardInputs(Ray ray){
        if (!onBoard) return;
        if (isAttacking) return;

        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo)){
            Transform r = hitInfo.transform;
            Vector3 to = r.position;
            Vector3 from = transform.position;

            if (r == transform) {
                if (Input.GetMouseButtonDown(0)) selected = !selected;
                return;
            }
            else if(actions>0 && selected) {
                // Non-medics react only to enemy board cards and the opposing player; medics react
                // only to this owner's board cards and skip Attackable.
                if (type !="medic"){
                    if (IsEnemy(r) || IsPlayer(r)){
                        // The turn toward the target runs as soon as it is hovered; the attack
                        // itself needs a click and a target that Attackable allows.
                        Quaternion rot = Quaternion.LookRotation(to-from);
                        StartCoroutine(SmoothRotate(rot, rotTime));
                        if (Input.GetMouseButtonDown(0) && Attackable(r)){
                            StartAttack(r);
                        }
                        return;
                    }
                }
                if (type == "medic"){
                    if (IsFriendlyCard(r)){
                        if (Input.GetMouseButtonDown(0)){
                            rifleShots.transform.LookAt(r);
                            // The action is spent when the heal starts, and MedicAttack sets
                            // isAttacking at once, which blocks further board input until it ends.
                            ChangeActions(-1);
                            StartCoroutine(MedicAttack(r));
                        }
                    }
                }
            }
            else{
                // Nothing targetable while armed with an action, so the card faces forward again
                // and a click disarms it.
                StartCoroutine(SmoothRotate(initialRot, rotTime));
                if(Input.GetMouseButtonDown(0)) selected = false;
            }
        }
        else{
            StartCoroutine(SmoothRotate(initialRot, rotTime));
            if(Input.GetMouseButtonDown(0)) selected = false;
        }
    }

    public bool IsEnemy(Transform target){
        // An enemy is a card on the board that belongs to a different Player.
        if (target.tag == "card" && target.GetComponent<Card>().Player != player && target.GetComponent<Card>().OnBoard) return true;
        return false;
    }

    public bool IsPlayer(Transform target){
        if (target.tag == "Player"){
            // Excludes this card's own Player and any object tagged Player that sits directly
            // under it.
            if (target != player && target.parent != player) return true;
        }
        return false;
    }
    
    public bool IsFriendlyCard(Transform target){
        if (target.tag == "card" && target.GetComponent<Card>().Player == player && target.GetComponent<Card>().OnBoard) return true;
        return false;
    }

    public bool Attackable(Transform target){
        if (IsEnemy(target)){
            // A card can be hit only if its depth is at least the deepest on its board, so with
            // depths 1 and 2 present only depth-2 cards are targets.
            if (target.GetComponent<CardStatus>().Depth >= target.GetComponent<Card>().boardPos.GetComponent<BoardMovement>().MaxDepth) return true;
        }
        else {
            // Any non-card target reaching here is a player, open only when its board's MaxDepth
            // is at most 1; an empty board gives 0.
            if (target.parent.GetComponent<Player>().board.GetComponent<BoardMovement>().MaxDepth <= 1) return true;
        }
        return false;
    }

    /// <summary>
    /// Slerps from the rotation at the start to targetRot over duration seconds, then sets
    /// targetRot exactly, since the loop's last step stops short of 1.
    /// </summary>
    IEnumerator SmoothRotate(Quaternion targetRot, float duration) {
        Quaternion startRot = transform.rotation;
        float elapsedTime = 0;

        while (elapsedTime < duration) {
            SetRot(startRot,targetRot, elapsedTime/duration);
            elapsedTime += Time.deltaTime;

            yield return new WaitForEndOfFrame();
        }
        SetRot(startRot, targetRot, 1);
    }

    void SetRot(Quaternion startRot, Quaternion targetRot, float percent){
        transform.rotation = Quaternion.Slerp(startRot, targetRot, percent);
    }
    
    void Lerp(Vector3 startPos, Vector3 targetPos, float percent){
        transform.position = Vector3.Lerp(startPos, targetPos, percent);
    }

    void HoverCard(){
        animator.SetBool("Selected", true);
    }

    void ExitCard(){
        animator.SetBool("Selected", false);
    }

    void ClickCard(){
        animator.SetBool("Clicked", true);
    }
    void UnclickCard(){
        animator.SetBool("Clicked", false);
    }

    public void ToBoard() {
        int mana = GetComponent<CardStatus>().MANA;
        onBoard = true;
        selected = false;
        // Pays the mana cost and takes the card out of the hand list and hand count before
        // deciding where it goes.
        player.GetComponent<Player>().ChangeMana(-mana);
        player.GetComponent<Player>().inHand.Remove(gameObject);
        player.GetComponent<Player>().handCards-=1;
        // Mana cards are never placed: they add one mana and destroy themselves.
        if (isMana){
            player.GetComponent<Player>().ChangeMana(1);
            Destroy(gameObject);
            return;
        }
        boardPos.GetComponent<BoardMovement>().AddCard(gameObject);
        transform.localRotation = Quaternion.Euler(0, 0, 0);
        // initialRot is reset to the board pose so later SmoothRotate calls return the card here
        // instead of to its hand pose.
        initialRot = transform.rotation;
        animator.SetBool("OnBoard", true);
        // Medics can act on the turn they are played; other cards wait for the next ResetActions.
        if (type=="medic"){
            ChangeActions(+1);
        }
    }

    void MoveToEnd(float time) {
        float radius = 0.1f;
        // Moves the card along local negative x until the thin capsule between p1 and p2 touches a
        // collider.
        if (!Physics.CheckCapsule(p1.position, p2.position, radius))
            transform.Translate(-speed * time, 0, 0);
    }

    public void StartAttack(Transform target) {
        // The action is spent before the type is chosen, so every attack costs one; an unknown
        // type string falls back to the melee Attack.
        ChangeActions(-1);
        switch (type) {
            case "gatlinggunner":
            StartCoroutine(GatlingAttack(target));
            break;

            case "trooper":
            StartCoroutine(TrooperAttack(target));
            break;

            case "sniper":
            StartCoroutine(SniperAttack(target));
            break;

            default:
            StartCoroutine(Attack(target));
            break;
        }
    }

    IEnumerator Attack(Transform target) {
        // The target's position is taken once, so the lunge ends where the target stood when the
        // attack began.
        Vector3 targetPos = target.position;
        isAttacking = true;
        Vector3 startPos = transform.position;
        float percent = 0;
        
        // With attackTime 0.3 each leg lasts about 0.3 seconds; the Lerp after the loop snaps to
        // the exact end point.
        while (percent <= 1) {
            Lerp(startPos, targetPos, percent);
            percent += Time.deltaTime/attackTime;
            yield return new WaitForEndOfFrame();
        }

        Lerp(startPos, targetPos, 1);
        PlayHitParticles(target);
        percent = 0;

        while (percent <= 1) {
            Lerp(targetPos, startPos, percent);
            percent += Time.deltaTime/attackTime;
            yield return new WaitForEndOfFrame();
        }
        Lerp(targetPos, startPos, 1);
        isAttacking = false;
        StartCoroutine(SmoothRotate(initialRot, rotTime));
        selected = false;
        // Melee against a card trades damage: each side loses HP equal to the other's DMG, and the
        // attacker's loss is applied first.
        if (IsEnemy(target)){
            GetComponent<CardStatus>().ChangeStatus(0, -target.GetComponent<CardStatus>().DMG , 0);
            target.GetComponent<CardStatus>().ChangeStatus(0, -GetComponent<CardStatus>().DMG , 0);
        }
        else if(IsPlayer(target)){
            target.parent.GetComponent<Player>().ChangeHp(-GetComponent<CardStatus>().DMG);
        }
    }

    IEnumerator GatlingAttack(Transform target) {
        isAttacking = true;

        BoardMovement enemyBoard;
        
        // The target only picks which board is hit; every card on it and its owner take the
        // damage.
        if (IsEnemy(target)){
            enemyBoard = target.GetComponent<Card>().boardPos.GetComponent<BoardMovement>();
        }
        else {
            enemyBoard = target.parent.GetComponent<Player>().board.GetComponent<BoardMovement>();
        }
        // The sign of the card's z position picks the angles for a 100-degree sweep: -50 to 50 or
        // 130 to 230.
        if (transform.position.z<0) StartCoroutine(SmoothRotate(Quaternion.Euler(0, -50, 0), 0.1f));
            else StartCoroutine(SmoothRotate(Quaternion.Euler(0, 130, 0), 0.1f));
        yield return new WaitForSeconds(0.1f);
        rifleShots.Play();
        gunFire.Play();
        
        if (transform.position.z<0) StartCoroutine(SmoothRotate(Quaternion.Euler(0, 50, 0), 2f));
            else StartCoroutine(SmoothRotate(Quaternion.Euler(0, 230, 0), 2));
        yield return new WaitForSeconds(2);
        // Hit effects play after the two-second sweep, and damage follows 0.3 seconds later
        // through DmgAllCards, which also damages the player.
        enemyBoard.HitAllCards();
        yield return new WaitForSeconds(0.3f);
        enemyBoard.DmgAllCards(-GetComponent<CardStatus>().DMG);
        isAttacking = false;
        StartCoroutine(SmoothRotate(initialRot, rotTime));
    }

    IEnumerator TrooperAttack(Transform target) {
        isAttacking = true;
        rifleShots.Play();
        gunFire.Play();
        yield return new WaitForSeconds(0.1f);
        // Two hit bursts play, but damage is applied once and the target does not strike back.
        PlayHitParticles(target);
        yield return new WaitForSeconds(0.2f);
        PlayHitParticles(target);
        yield return new WaitForSeconds(0.1f);
       
        isAttacking = false;
        StartCoroutine(SmoothRotate(initialRot, rotTime));
        selected = false;
        if (IsEnemy(target)){
            target.GetComponent<CardStatus>().ChangeStatus(0, -GetComponent<CardStatus>().DMG , 0);
        }
        else if(IsPlayer(target)){
            target.parent.GetComponent<Player>().ChangeHp(-GetComponent<CardStatus>().DMG);
        }
    }

    IEnumerator SniperAttack(Transform target) {
        isAttacking = true;
        rifleShots.Play();
        gunFire.Play();
        yield return new WaitForSeconds(0.05f);
        PlayHitParticles(target);
        yield return new WaitForSeconds(0.2f);
        
        isAttacking = false;
        StartCoroutine(SmoothRotate(initialRot, rotTime));
        selected = false;
        if (IsEnemy(target)){
            target.GetComponent<CardStatus>().ChangeStatus(0, -GetComponent<CardStatus>().DMG , 0);
        }
        else if(IsPlayer(target)){
            target.parent.GetComponent<Player>().ChangeHp(-GetComponent<CardStatus>().DMG);
        }
    }

    IEnumerator MedicAttack(Transform target) {
        isAttacking = true;
        rifleShots.Play();
        gunFire.Play();
        yield return new WaitForSeconds(0.2f);
        target.GetComponent<Card>().healParticles.Play();
        yield return new WaitForSeconds(1f);
        isAttacking = false;
        StartCoroutine(SmoothRotate(initialRot, rotTime));
        selected = false;
        // A heal passes DMG as a positive HP change, which ChangeStatus caps at MaxHp.
        target.GetComponent<CardStatus>().ChangeStatus(0, GetComponent<CardStatus>().DMG , 0);
    }

    void PlayHitParticles(Transform target){
        if (IsEnemy(target)){
            target.GetComponent<Card>().hitParticles.Play();
        }
        else if(IsPlayer(target)){
            target.parent.GetComponent<Player>().hitParticles.Play();
        }
    }

}
