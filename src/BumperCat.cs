/*
 * Drives one cat in a bump-and-push arena match, either the player-controlled main character or an
 * AI enemy, steering with a NavMeshAgent and taking knockback through a Rigidbody. While the match
 * runs, Update adds extra downward force and turns the body toward the agent's steering point. For
 * cats still in play it also moves the player along its set heading, steers the AI toward a target
 * or an idle point, expires last-hit credit and ends any knockback. Collisions drive play: a bump
 * calls PushCat on the other cat, which disables its agent until ManagePushCatTimer hands control
 * back. Touching an "Eliminate" surface marks the cat out, credits its last hitter and makes
 * GameManager refresh enemy targets. Points feed size, push power, mass and speed through the
 * UpdateBumperCat methods, and FactoryReset returns these values, the physics and the floating UI
 * to their defaults.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using System;
using UnityEngine.AI;
using System.Linq;

public class BumperCat : MonoBehaviour
{
    /// <summary>
    /// Identifies this cat for hit credit: RegisterHitByPlayer stores the bumping cat's number, and
    /// GameManager looks cats up by it. FactoryReset puts it back to -1, and the AI treats a target
    /// carrying this same number as itself.
    /// </summary>
    public int playerNumber = -1;
    [Header("General Info")]
    public string id;
    public string catName;
    public string iapID;
    public string unlockDescription;
    public UNLOCKTYPE unlockType;
    public enum UNLOCKTYPE
    {
        NONE,
        COIN,
        ELIM,
        WIN,
        DAY,
        RANK,
        IAP,
        PLAY
    }
    public int rarity;
    public int cost;
    public int currentProgress;
    public int maxProgress;
    public int owned;
    public Sprite catSprite;

    [Header("Movement Type")]
    public bool isMainCharacter;
    public bool isEnemy;

    [Header("Component Reference")]
    public AudioSource catAS;
    public GameObject floatingUI;
    public RectTransform floatingUIRT;
    public Image floatingImage;
    public Text floatingText;
    public SpriteRenderer mainCharacterRing;
    public NavMeshAgent agent;
    public Rigidbody rigidbodyRef;
    public Animator bumperCatAnim;
    public AnimationClip[] bumperCatAnimClip;
    public string[] bumperCatAnimName;
    public BoxCollider[] bumpers;
    public GameObject[] particleGO;
    public ParticleSystem critParticle;
    public Renderer[] modelRendererRef;
    public ObjectMaterialLerp[] modelMaterialLerpRef;
    /// <summary>
    /// ChangeMaterialColor replaces this with a new block on every call and writes it to each
    /// renderer, so the colour is set per renderer rather than on a shared material.
    /// </summary>
    MaterialPropertyBlock propBlock;

    [Header("In Match Datas")]
    public Color currentColor;
    public bool isEliminated = false;
    public string playerName;
    public int point;
    public int kill;
    /// <summary>
    /// Set on elimination as maxEnemyCount minus GameManager's remaining in-match count; for
    /// example, 10 and 7 give 3.
    /// </summary>
    public int deathOrder;

    public BumperCat target;
    /// <summary>
    /// Range for the random idle length in IdleCountdownCorou, with x as the minimum seconds and y
    /// as the maximum.
    /// </summary>
    public Vector2 idleTimerMinMax;
    /// <summary>
    /// bumpedLimit is redrawn from this range on every cat collision. The int cast truncates, so a
    /// draw of 3.8 gives a limit of 3.
    /// </summary>
    public Vector2 bumpTimeMinMax;

    /// <summary>
    /// Scale added per point on top of bodyDefaultSize; with 0.2 and 3 points, a cat settles at
    /// 1.6.
    /// </summary>
    public float sizeGrowthMultiplier = 0.2f;
    public float fallDownSpeed = 1.75f;
    [Header("Bumper Forces")]
    public float forceDuration = 0.25f;
    /// <summary>
    /// True from PushCat until forceDuration has passed. While it is set, ExtraGravity adds nothing
    /// and AI chasing is skipped.
    /// </summary>
    bool isPushingCat;
    float pushCatTimer;
    /// <summary>
    /// Force handed to the other cat on a bump, recomputed as defaultCollisionPower plus point
    /// times collisionGrowthMultiplier; for example, 500 + 4 × 50 = 700.
    /// </summary>
    public float collisionPower = 500f;
    public float defaultCollisionPower = 500f;
    public float collisionGrowthMultiplier = 50f;
    public float criticalMultiplier = 2f;
    public float defaultMass = 1f;
    public float massGrowthMultiplier = 0.2f;
    float bodyDefaultSize = 1f;
    float floatingUIDefaultSize = 0.01f;

    /// <summary>
    /// Set on elimination or through SetLandingFailed, and cleared by ChargeDefibrillator. While
    /// true, a push does not re-enable an enemy's agent, the AI moves straight ahead without
    /// steering, and other enemies drop this cat as a target.
    /// </summary>
    bool landingFailed = false;

    [Header("Movement Related")]
    public float defaultAgentSpeed = 2.8f;
    public float agentSpeedGrowthMultiplier = 0.2f;
    public float extraRotationSpeed = 50f;

    bool isIdle = false;

    /// <summary>
    /// Cat collisions counted since the last idle spell. When the count reaches bumpedLimit, an
    /// enemy starts IdleCountdownCorou, which zeroes the count once the wait ends.
    /// </summary>
    int bumpedTime = 0;
    int bumpedLimit = 5;

    /// <summary>
    /// Point the enemy walks to while idle, handed in by GameManager through SetIdleTarget.
    /// </summary>
    Transform idleTarget;

    float idleTimer = 2f;

    /// <summary>
    /// playerNumber of the last cat that bumped this one, or -1 for nobody. That cat is credited if
    /// this one falls, and ManageLastHits clears the value after lastHitLimit seconds (3) without a
    /// new hit.
    /// </summary>
    int lastHitByPlayer = -1;
    float lastHitTimer;
    float lastHitLimit = 3;

    float distanceFromGround;
    float groundedRange = 0.4f;
    bool grounded;

    Vector2 analogForce = Vector2.zero;
    /// <summary>
    /// Heading in degrees for the main character, which ManagePlayerMovement writes each frame as
    /// its only rotation.
    /// </summary>
    float eulerAngleY = 0f;

    bool isDraggingBud = false;

    /// <summary>
    /// Resets the agent speed on every enable, so a speed raised from points by
    /// UpdateBumperCatSpeed does not carry into the next enable.
    /// </summary>
    private void OnEnable()
    {
        if (agent != null)
        {
            agent.speed = defaultAgentSpeed;
        }
    }

    /// <summary>
    /// Gravity and facing also run for eliminated cats so they keep falling; movement, AI, hit
    /// expiry and push timing stop once the cat is out.
    /// </summary>
    private void Update()
    {
        ExtraGravity();
        ExtraRotation();

        if (!isEliminated)
        {
            ManagePlayerMovement();
            ManageAIMovementAndBehaviour();
            ManageLastHits();
            ManagePushCatTimer();
        }
    }

    /// <summary>
    /// Adds fallDownSpeed of downward force each frame on top of normal Rigidbody gravity, but only
    /// while no push is active.
    /// </summary>
    void ExtraGravity()
    {
        if(GameManager.instance.GetIsMatchStarted())
        {
            if(rigidbodyRef.useGravity && !isPushingCat)
            {
                    rigidbodyRef.AddForce(-Vector3.up * fallDownSpeed);
            }
        }
    }

    /// <summary>
    /// Turns the cat toward the agent's steering point faster than the agent would on its own. With
    /// extraRotationSpeed 50 at 60 fps, the lerp factor is about 0.83, so the facing nearly snaps
    /// each frame.
    /// </summary>
    void ExtraRotation()
    {
        if (GameManager.instance.GetIsMatchStarted())
        {
            //Borrowed from https://forum.unity.com/threads/extra-rotation-speed-for-nav-mesh-agent.125614/
            var velocity = agent.steeringTarget - transform.position; 

			// LookRotation on a zero vector is invalid in Unity, so the turn is skipped when the
			// cat already sits on its steering point.
			if (velocity != Vector3.zero)
            {
				gameObject.transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(velocity), Time.deltaTime * extraRotationSpeed);
            }
        }
    }

    /// <summary>
    /// The main character moves by translating its transform forward at agent.speed rather than by
    /// agent pathing, with its heading taken from SetEulerAngleY. Movement stops once the match
    /// ends.
    /// </summary>
    private void ManagePlayerMovement()
    {   
        if(isMainCharacter)
        {
            transform.localEulerAngles = new Vector3(0f, eulerAngleY, 0f);

            if (GameManager.instance.GetIsMatchStarted() && !isEliminated && !GameManager.instance.GetIsMatchEnded())
            {
                transform.localPosition += transform.forward * agent.speed * Time.deltaTime;
            }
        }
    }

    public void SetAnalogForce(Vector2 _force)
    {
        analogForce = _force;
    }

    public void SetEulerAngleY(float _angle)
    {
        eulerAngleY = _angle;
    }

    public void SetIsDraggingBud(bool _value)
    {
        isDraggingBud = _value;
    }

    public bool GetIsDraggingBud()
    {
        return isDraggingBud;
    }

    /// <summary>
    /// Casts a ray straight down of length distanceFromGround plus groundedRange (0.4 by default)
    /// and records in grounded whether anything was hit.
    /// </summary>
    void CheckGrounded()
    {
        if(Physics.Raycast(transform.position, -Vector3.up, distanceFromGround + groundedRange))
        {
            grounded = true;
        }
        else
        {
            grounded = false;
        }
    }

    /// <summary>
    /// Handles three tags by checking them one after another: "Eliminate" takes the cat out,
    /// "BumperCat" pushes the other cat away from this one, and "Interactable" pushes this cat away
    /// from the object.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        Collider other = collision.gameObject.GetComponent<Collider>();

        if (other.gameObject.CompareTag("Eliminate"))
        {
            // A second contact with an eliminating surface returns early, so the credit, kill feed
            // and EndMatch happen once per elimination.
            if (isEliminated)
            {
                return;
            }

            isEliminated = true;
            
            deathOrder = GameManager.instance.maxEnemyCount - GameManager.instance.GetRemainingInMatchBumperCatCount();

            // Revert Kill
            if (lastHitByPlayer >= 0)
            {
                // The last hitter receives this cat's point plus one; for example, a cat holding 2
                // points hands over 3.
                GameManager.instance.GivePointToBumperCatWithNumber(lastHitByPlayer, point + 1);
            }

            // Update Kill Feed
            UpdateKillFeed(lastHitByPlayer, this);

            // With the agent off, the Rigidbody falls freely, and landingFailed makes other
            // enemies stop chasing this cat.
            landingFailed = true;            
            agent.enabled = false;

            if (isMainCharacter)
            {
                GameManager.instance.EndMatch(false);
                AudioManager.instance.PlayDieSFX();
            }

            // Turns off the bumper colliders so the falling cat stops colliding through them.
            SetBumpersState(false);

            GameManager.instance.RefreshAllActiveInMatchEnemyTarget(); //Refresh all enemy target

            GameManager.instance.SpawnSplashAtPos(transform.position);
        }

        if(other.gameObject.CompareTag("BumperCat"))
        {
            // The first contact point places the bump particle.
            ContactPoint contact = collision.contacts[0];

            BumperCat otherBumperCat = collision.gameObject.GetComponent<BumperCat>();

            if (otherBumperCat != null)
            {
                // Each cat records the other as its last hitter, so whichever one falls credits
                // the other. Both cats run this handler on the same impact, so each one pushes the
                // other.
                RegisterHitByPlayer(otherBumperCat.playerNumber); // Last hit

                // The push direction runs from this cat to the other and is flattened onto the
                // ground plane and normalized, so only collisionPower sets its strength.
                Vector3 direction = otherBumperCat.transform.position - transform.position;
                direction.y = 0;
                direction.Normalize();

                otherBumperCat.PushCat(direction, collisionPower);
                otherBumperCat.RegisterHitByPlayer(playerNumber);

                // Index 2 requires bumperCatAnimName to hold at least three names.
                bumperCatAnim.Play(bumperCatAnimName[2]); //Play bump anim

                ActivateParticle(0, contact.point); //Activate bump Particle
            }

           // Counts every cat contact, including one whose BumperCat component was not found, and
           // draws a fresh limit each time.
           bumpedTime++;
            bumpedLimit = (int)UnityEngine.Random.Range(bumpTimeMinMax.x, bumpTimeMinMax.y);

            if (isEnemy)
            {
                // Only an enemy whose agent is active can start idling, and IdleCountdownCorou
                // itself does nothing if the cat is already idle.
                if (agent.enabled)
                {
                    if (bumpedTime >= bumpedLimit)
                    {
                        StartCoroutine(IdleCountdownCorou());
                    }
                }
            }

            //Play bump sound
            if (isMainCharacter)
            {
                AudioManager.instance.PlayBumpSFX();    
            }

            if(isEnemy)
            {                
                // The bot bump sound plays only for enemy-on-enemy impacts. When the main
                // character is involved, its own handler plays PlayBumpSFX.
                if (otherBumperCat != null && otherBumperCat.isEnemy)
                {
                    catAS.PlayOneShot(AudioManager.instance.botBumpSFX);
                }                
            }
        }

        if(other.gameObject.CompareTag("Interactable"))
        {
            ContactPoint contact = collision.contacts[0];
            InteractableBump interactableBump = collision.gameObject.GetComponent<InteractableBump>();

            if (interactableBump != null)
            {
                // The direction points from the object to this cat, so the cat is shoved away by
                // the object's bumpPower.
                Vector3 direction = transform.position - interactableBump.transform.position;
                direction.y = 0;
                direction.Normalize();

                PushCat(direction, interactableBump.bumpPower);

                bumperCatAnim.Play(bumperCatAnimName[2]); //Play bump anim

                ActivateParticle(0, contact.point); //Activate bump Particle
            }

            if (isMainCharacter)
            {
                AudioManager.instance.PlayMushroomBumpSFX();
            }

            if (isEnemy)
            {
                catAS.PlayOneShot(AudioManager.instance.mushroomBumpSFX);
            }
        }
    }

    /// <summary>
    /// The timer counts up from the last RegisterHitByPlayer. At the limit it is clamped there and
    /// the credit drops to -1, until a new hit resets it to zero.
    /// </summary>
    void ManageLastHits()
    {
        //Revert/Take back last hit reward. RegisterLastHit(-1) <-- means nobody from the player owns this 
        if (GameManager.instance.GetIsMatchStarted())
        {
            lastHitTimer += Time.deltaTime;

            if (lastHitTimer >= lastHitLimit)
            {
                lastHitTimer = lastHitLimit;
                lastHitByPlayer = -1;
            }
        }
    }

    /// <summary>
    /// After forceDuration (0.25 s by default), all motion is stopped and enemies that have not
    /// failed landing get their agent back. Speed is then recomputed from points, because PushCat
    /// set it to 0, which also halted the main character's forward movement.
    /// </summary>
    void ManagePushCatTimer()
    {
        if (GameManager.instance.GetIsMatchStarted())
        {
            if (isPushingCat)
            {
                pushCatTimer += Time.deltaTime;

                if (pushCatTimer >= forceDuration)
                {
                    pushCatTimer = forceDuration;
                    rigidbodyRef.velocity = Vector3.zero;
                    rigidbodyRef.angularVelocity = Vector3.zero;

                    if (!landingFailed)
                    {
                        if(isEnemy)
                        {
                            agent.enabled = true;
                        }
                    }

                    //Update Agent Speed because this enemy might evolve
                    UpdateBumperCatSpeed();

                    isPushingCat = false;
                }
            }
        }
    }

    /// <summary>
    /// Clears the current motion and disables the agent, so the agent does not drive the position
    /// while the force acts. It then applies a horizontal force and starts the push timer. For
    /// example, direction (0.6, 0, 0.8) with power 700 gives a force of (420, 0, 560).
    /// </summary>
    public void PushCat(Vector3 pushDirection, float pushPower)
    {
        rigidbodyRef.velocity = Vector3.zero;
        rigidbodyRef.angularVelocity = Vector3.zero;

        Vector3 _pushDir = new Vector3(pushDirection.x, 0, pushDirection.z);

        agent.enabled = false;
        agent.speed = 0;
        rigidbodyRef.AddForce(_pushDir * pushPower);

        StartPushCatTimer();
    }

    void StartPushCatTimer()
    {
        pushCatTimer = 0f;
        isPushingCat = true;
    }

    /// <summary>
    /// Plays a two-step pop. Over 0.1 s the cat scales to one point beyond its size, then over 0.2
    /// s it settles to the size its points give; for example, 3 points at 0.2 goes to 1.8, then
    /// back to 1.6. A main character with the growth ad uses point plus the ad growth size in both
    /// steps, so it grows without overshooting.
    /// </summary>
    IEnumerator SizeScaleCorou()
    {
        Vector3 _currentSize = this.gameObject.transform.localScale;

        int _growthInt;

        if(isMainCharacter)
        {
            if (GameManager.instance.GetGrowthAdWatched())
            {
                _growthInt = point + (int)GameManager.instance.GetAdGrowthSize();
            }
            else
            {
                _growthInt = point + 1;
            }                        

        }
        else
        {
            _growthInt = point + 1;
        }

        float _newBiggerSize = bodyDefaultSize + (_growthInt * sizeGrowthMultiplier);
        Vector3 _biggerTargetSize = new Vector3(_newBiggerSize, _newBiggerSize, _newBiggerSize);

        float _counter = 0;
        float _time = 0.1f;
        while (_counter < _time)
        {
            _counter += Time.deltaTime;
            // Vector3.Lerp clamps its factor to 1, so the last frame lands exactly on the target
            // even when the counter passes _time.
            this.gameObject.transform.localScale = Vector3.Lerp(_currentSize, _biggerTargetSize, _counter / _time);

            yield return null;
        }

        float _newSize;

        if (isMainCharacter)
        {
            if (GameManager.instance.GetGrowthAdWatched())
            {
                _growthInt = point + (int)GameManager.instance.GetAdGrowthSize();
                _newSize = bodyDefaultSize + (_growthInt * sizeGrowthMultiplier);
            }
            else
            {
                _growthInt = point;
                _newSize = bodyDefaultSize + (_growthInt * sizeGrowthMultiplier);
            }

        }
        else
        {
            _growthInt = point;
            _newSize = bodyDefaultSize + (_growthInt * sizeGrowthMultiplier);
        }

        Vector3 _targetSize = new Vector3(_newSize, _newSize, _newSize);

        float _counterTwo = 0;
        float _timeTwo = 0.2f;
        while (_counterTwo < _timeTwo)
        {
            _counterTwo += Time.deltaTime;
            this.gameObject.transform.localScale = Vector3.Lerp(_biggerTargetSize, _targetSize, _counterTwo / _timeTwo);

            yield return null;
        }

        //Make Floating UI bigger if bumper cat is growing too
        float _floatingUIScaler = (1 / _newSize) * floatingUIDefaultSize;

        floatingUI.transform.localScale = new Vector3(_floatingUIScaler, _floatingUIScaler, floatingUIDefaultSize);
    }

    /// <summary>
    /// Records the hitter and restarts the window in which it keeps credit.
    /// </summary>
    public void RegisterHitByPlayer(int hittingPlayer)
    {
        lastHitByPlayer = hittingPlayer;
        lastHitTimer = 0;
    }

    /// <summary>
    /// StartCoroutine cannot run on an inactive object, so the pop and camera move are skipped for
    /// inactive or eliminated cats.
    /// </summary>
    public void UpdateBumperCatSize()
    {
        if (gameObject.activeInHierarchy && !isEliminated)
        {
            // Scale effect
            StartCoroutine(SizeScaleCorou());

            // Camera scroll
            if (isMainCharacter)
            {
                GameManager.instance.camFollowScriptRef.LerpMainCatCameraPos();
            }
        }
    }

    /// <summary>
    /// For a main character with the growth ad, the ad growth size is added to the points; for
    /// example, 2 points plus 3 at multiplier 50 gives 500 + 250 = 750.
    /// </summary>
    public void UpdateBumperCatCollisionPower()
    {
        if (isMainCharacter)
        {
            if (GameManager.instance.GetGrowthAdWatched())
            {
                collisionPower = defaultCollisionPower + ((point + GameManager.instance.GetAdGrowthSize()) * collisionGrowthMultiplier);
            }
            else
            {
                collisionPower = defaultCollisionPower + (point * collisionGrowthMultiplier);
            }

        }
        else
        {
            collisionPower = defaultCollisionPower + (point * collisionGrowthMultiplier);
        }
    }

    /// <summary>
    /// Mass grows linearly with points; the defaults give 1 + 5 × 0.2 = 2 at 5 points.
    /// </summary>
    public void UpdateBumperCatMass()
    {
        if (isMainCharacter)
        {
            if (GameManager.instance.GetGrowthAdWatched())
            {
                rigidbodyRef.mass = defaultMass + ((point + GameManager.instance.GetAdGrowthSize()) * massGrowthMultiplier);
            }
            else
            {
                rigidbodyRef.mass = defaultMass + (point * massGrowthMultiplier);
            }

        }
        else
        {
            rigidbodyRef.mass = defaultMass + (point * massGrowthMultiplier);
        }
    }

    /// <summary>
    /// Agent speed grows linearly with points; the defaults give 2.8 + 5 × 0.2 = 3.8 at 5 points.
    /// The main character also moves at this speed.
    /// </summary>
    public void UpdateBumperCatSpeed()
    {
        if (isMainCharacter)
        {
            if (GameManager.instance.GetGrowthAdWatched())
            {
                agent.speed = defaultAgentSpeed + ((point + GameManager.instance.GetAdGrowthSize()) * agentSpeedGrowthMultiplier);
            }
            else
            {
                agent.speed = defaultAgentSpeed + (point * agentSpeedGrowthMultiplier);
            }

        }
        else
        {
            agent.speed = defaultAgentSpeed + (point * agentSpeedGrowthMultiplier);
        }
    }

    /// <summary>
    /// Called on the falling cat itself, with itself as the victim. A line is posted only when a
    /// non-main cat falls to a last hitter that is the main character. The line shows the victim's
    /// name in its colour as hex (red becomes "#FF0000") and the point + 1 reward granted above.
    /// </summary>
    public void UpdateKillFeed(int _killerId, BumperCat _victim)
    {
        if (isMainCharacter == false)
        {
            string _killerName = string.Empty;
            BumperCat _killerObject = GameManager.instance.FindLastHitPlayerWithNumber(_killerId);
            int _victimPoint = point + 1;

            string _hexColor = "#" + ColorUtility.ToHtmlStringRGB(_victim.currentColor);

            if (_killerObject != null)
            {
                if (_killerObject.isMainCharacter)
                {
                    _killerName = string.Format("{0} 击败了 <color={1}>{2}</color> \n <color=orange>+{3}</color>",
                        "你", _hexColor, _victim.playerName, _victimPoint);

                    GameManager.instance.UpdateKillFeed(_killerName);
                }
            }           
        }
    }

    /// <summary>
    /// An enemy is either chasing its target or walking to an idle point. A target that is itself,
    /// has failed landing, or, for enemy targets, has its agent off triggers a new search. When at
    /// most one cat remains, the enemy idles instead of searching.
    /// </summary>
    void ManageAIMovementAndBehaviour()
    {
        if (!isEnemy || !GameManager.instance.GetIsMatchStarted())
            return;

        if (!isEliminated && !landingFailed)
        {   
            if (!isIdle)
            {
                // If has target
                if (target != null)
                {
                    // If target is suicided
                    if (target.playerNumber == playerNumber)
                    {
                        FindNewTarget();
                    }

                    // Target is another enemy; none when FindNewTarget found no opponent
                    if (target != null && target.isEnemy)
                    {
                        // If target is still standing up. Go for them
                        // If it has no target. which means it has fallen, then find a new target
                        if (target.agent.enabled && !isPushingCat && !target.landingFailed)
                        {
                            if (agent.enabled)
                            {
                                agent.SetDestination(target.transform.position);
                            }
                        }
                        else
                        {
                            FindNewTarget();
                        }
                    }
                    // Or Player
                    else if (target != null && target.isMainCharacter)
                    {
                        // If target is still standing up
                        if (!isPushingCat && !target.landingFailed)
                        {
                            if (agent.enabled)
                            {
                                agent.SetDestination(target.transform.position);

                            }
                        }
                        else
                        {
                            // If only 2 cat left (you and em)
                            // If it has no target. which means it has fallen
                            if (GameManager.instance.GetRemainingInMatchBumperCatCount() <= 1)
                            {
                                isIdle = true;
                            }
                            else
                            {
                                FindNewTarget();
                            }
                        }
                    }
                }
                else // Go Idle
                {
                    // Only if there are more than 1 alive, then find new target
                    if (GameManager.instance.GetRemainingInMatchBumperCatCount() > 1)
                    {
                        FindNewTarget();
                    }
                    else
                    {
                        isIdle = true;
                    }
                }
            }
            else // Go second target while idling
            {
                // While idle, the enemy walks to idleTarget. On arrival it asks GameManager for a
                // new idle point, and it returns to hunting only if more than one cat remains.
                if (idleTarget != null)
                {
                    if (agent.enabled)
                    {
                        agent.SetDestination(idleTarget.position);
                    }
                    

                    if (CheckDestinationReached())
                    {
                        // Only stop idle if other opponent are more than 1
                        if (GameManager.instance.GetRemainingInMatchBumperCatCount() > 1)
                        {
                            isIdle = false;
                        }

                        // Then choose new target
                        GameManager.instance.GetRandomIdleTargetForEnemyBumperCat(this);
                    }
                }
            }
        }
        else // If eliminated and falling down
        {
            // Update calls this only for cats not eliminated, so this branch runs when
            // landingFailed is set; the cat keeps sliding forward at agent.speed without steering.
            transform.localPosition += transform.forward * agent.speed * Time.deltaTime;
        }
    }

    /// <summary>
    /// Also nudges the cat forward by one frame's movement. With more than one cat remaining,
    /// GameManager picks a new target; otherwise the target is cleared and EndMatch(true) is
    /// called.
    /// </summary>
    void FindNewTarget()
    {
        transform.localPosition += transform.forward * agent.speed * Time.deltaTime;

        if (!isIdle)
        {
            if (GameManager.instance.GetRemainingInMatchBumperCatCount() > 1)
            {                
                target = GameManager.instance.GetTargetForEnemyBumperCat(this); 
            }
            else
            {
                target = null;                
                GameManager.instance.EndMatch(true);
            }
        }
    }

    /// <summary>
    /// Arrival means the agent is enabled, has no path being computed, is within 0.25 units, and
    /// either has no path or has stopped moving.
    /// </summary>
    bool CheckDestinationReached()
    {
        // Check if we've reached the destination
        bool _isDone = false;

        if (agent.enabled)
        { 
            if (!agent.pathPending)
            {
                if (agent.remainingDistance <= 0.25f)
                {
                    if (!agent.hasPath || agent.velocity.sqrMagnitude == 0f)
                    {
                        _isDone = true;
                    }
                }
            }
        }   

        return _isDone;
    }

    /// <summary>
    /// Requests an idle point, idles for a random number of seconds, then zeroes the bump count and
    /// leaves idle. The loop body runs once because it clears isIdle after the wait, even if idling
    /// was ended earlier elsewhere.
    /// </summary>
    IEnumerator IdleCountdownCorou()
    {
        if(!isIdle)
        {
            GameManager.instance.GetRandomIdleTargetForEnemyBumperCat(this);
            isIdle = true;
            idleTimer = UnityEngine.Random.Range(idleTimerMinMax.x, idleTimerMinMax.y);

            while(isIdle)
            {
                yield return new WaitForSeconds(idleTimer);
                bumpedTime = 0;
                isIdle = false;
            }
        }        
    }

    /// <summary>
    /// The target's position is read when the agent is enabled, so a null target is only accepted
    /// while the agent is off or missing.
    /// </summary>
    public void SetTarget(BumperCat _target)
    {
        target = _target;

        if (agent != null)
        {
            if (agent.enabled)
            {
                agent.SetDestination(target.transform.position);
            }            
        }        
    }

    public void SetIdleTarget(Transform _idleTarget)
    {
        idleTarget = _idleTarget;
    }

    /// <summary>
    /// Restores points, power, mass, speed, scale and UI scale to defaults and leaves the agent
    /// disabled. It re-freezes Y movement for enemies, re-enables the bumpers, clears the
    /// elimination, landing and idle flags, and sets the sound volume from AudioManager's toggle.
    /// </summary>
    public void FactoryReset()
    {
        playerNumber = -1;
        point = 0;
        kill = 0;
        collisionPower = defaultCollisionPower;

        rigidbodyRef.mass = defaultMass;
        agent.enabled = false;
        agent.speed = defaultAgentSpeed;
        rigidbodyRef.velocity = Vector3.zero;
        rigidbodyRef.angularVelocity = Vector3.zero;

        transform.localScale = new Vector3(bodyDefaultSize, bodyDefaultSize, bodyDefaultSize);

        // With bodyDefaultSize 1, this gives the default 0.01.
        float _floatingUIScaler = (1 / bodyDefaultSize) * floatingUIDefaultSize;
        floatingUI.transform.localScale = new Vector3(_floatingUIScaler, _floatingUIScaler, floatingUIDefaultSize);
        floatingUI.SetActive(false);

        mainCharacterRing.gameObject.SetActive(false);

        ToggleConstraints(true);
        SetBumpersState(true);
        isEliminated = false;
        landingFailed = false;
        isIdle = false;

        // Update SFX Volume Here
        if (AudioManager.instance != null)
        {
            if (AudioManager.instance.GetSoundToggle())
            {
                catAS.volume = AudioManager.instance.GetSFXMaxVol();
            }
            else
            {
                catAS.volume = 0;
            }
        }
    }

    public void UpdateLayoutGroup()
    {
        LayoutRebuilder.ForceRebuildLayoutImmediate(floatingUIRT);
    }

    public bool GetHasLandingFailed()
    {
        return landingFailed;
    }

    public void SetLandingFailed(bool _state)
    {
        landingFailed = _state;
    }

    /// <summary>
    /// Passing true only changes enemies, freezing their vertical position and X/Z tilt, while the
    /// main character's constraints stay as they were. Passing false unfreezes vertical position
    /// for any cat so it can fall.
    /// </summary>
    public void ToggleConstraints(bool _state)
    {
        if(_state)
        {
            if (isEnemy)
            {
                rigidbodyRef.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            }
        }
        else
        {
            rigidbodyRef.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        }
    }

    public void SetBumpersState(bool _state)
    {
        for (int i=0; i < bumpers.Length; i++)
        {
            bumpers[i].enabled = _state;
        }
    }

    /// <summary>
    /// The index is not range-checked, so it must be within bumpers.
    /// </summary>
    public BoxCollider GetBumperNo(int _index)
    {
        return bumpers[_index];
    }

    /// <summary>
    /// Indexes outside particleGO are ignored. The particle is placed at the contact's x and z, at
    /// a fixed height of 0.5.
    /// </summary>
    public void ActivateParticle(int _index, Vector3 _contactPoint)
    {
        if (_index >= 0 && _index < particleGO.Length)
        {
            // Set particle contact point
            particleGO[_index].transform.position = new Vector3(_contactPoint.x, 0.5f, _contactPoint.z);

            // Play Particle
            particleGO[_index].SetActive(true);
        }
    }

    public void ActivateCriticalParticle()
    {
        // Play Particle
        critParticle.Play();
    }

    /// <summary>
    /// The index is not range-checked, so it must be within bumperCatAnimName.
    /// </summary>
    public void PlayAnimNo(int _index)
    {
        bumperCatAnim.Play(bumperCatAnimName[_index]);
    }

    public float GetLastHitTimer()
    {
        return lastHitTimer;
    }

    public int GetLastHitByPlayerId()
    {
        return lastHitByPlayer;
    }

    public void AttemptToRevive()
    {
        StartCoroutine(ChargeDefibrillator());
    }

    /// <summary>
    /// After 2 seconds, a cat that was not eliminated meanwhile has landingFailed cleared. An enemy
    /// also gets its agent back and leaves idle, and GameManager then refreshes every enemy's
    /// target.
    /// </summary>
    IEnumerator ChargeDefibrillator()
    {
        yield return new WaitForSeconds(2);

        if(isMainCharacter)
        {
            if(!isEliminated)
            {
                landingFailed = false;
                GameManager.instance.RefreshAllActiveInMatchEnemyTarget(); //Refresh all enemy target
            }
        }

        if(isEnemy)
        {
            if(!isEliminated)
            {
                agent.enabled = true;
                landingFailed = false;
                isIdle = false;
                GameManager.instance.RefreshAllActiveInMatchEnemyTarget(); //Refresh all enemy target
            }
        }
    }

    public void EnableMaterialLerp()
    {
        for (int i = 0; i < modelMaterialLerpRef.Length; i++)
        {
            modelMaterialLerpRef[i].enabled = true;
        }
    }

    /// <summary>
    /// Reads each renderer's current block first, so other overrides already set on it are kept
    /// when _Color is written.
    /// </summary>
    public void ChangeMaterialColor(Color _color)
    {
        propBlock = new MaterialPropertyBlock();

        for (int i = 0; i < modelRendererRef.Length; i++)
        {
            modelRendererRef[i].GetPropertyBlock(propBlock);

            propBlock.SetColor("_Color", _color);

            modelRendererRef[i].SetPropertyBlock(propBlock);
        }        
    }

    public enum ABILITY
    {
        NOTHING,
        DASHFORWARD,
        DASHLEFT,
        DASHRIGHT,
        BRAKE,
        SHIELD,
        JUMP,
        FLY,
        SPEEDBOOST,
        SHOOTFORWARD,
        SHOOTBACK,
        SHOOTFNB,
        INVI
    }
}
