/*
 * Runs a zombie that finds the nearest throwable enemy, walks both toward each other, and throws
 * it at the player. Searching runs every fThrowerFetchTargetInterval seconds, or every frame until
 * the first throw. With no target in range it walks to the player. The held target is tracked by
 * transform and its cached EnemyBehaviour. After a throw, fEventTimer keeps the thrower facing the
 * player, and a grunt plays when the timer ends. If the thrower dies while holding a target, that
 * target dies with it.
 */
using UnityEngine;

public class Enemy_ZombieThrower : EnemyBehaviour
{
    /// <summary>
    /// Shared switch; when false, every thrower turns its component off at its next search tick.
    /// </summary>
    internal static bool bAllowThrowing = true;
    internal static float fThrowerFetchTargetInterval = 0.3f;

    float fLastFetchTarget = 0f;
    /// <summary>
    /// Chosen target, kept until thrown or dropped; non-null blocks a new search.
    /// </summary>
    Transform transformThrowableTarget = null;
    /// <summary>
    /// Hand point that a thrown enemy copies during its hold phase.
    /// </summary>
    [SerializeField] Transform transformLocalThrowTargetPos = null;
    float fFetchTargetDistance = 0f;
    /// <summary>
    /// Filled on the tick after a target is chosen, so throwing needs at least two search ticks.
    /// </summary>
    EnemyBehaviour throwTargetBehaviour = null;

    [SerializeField] Animator anim = null;
    /// <summary>
    /// Extra seconds added before the next search after a throw.
    /// </summary>
    [SerializeField] float fThrowCooldown = 0f;
    bool bThrownOnce = false;
    bool bGruntOnThrow = false;


    void Update()
    {
        // Added delay time to let player see enemy first before throwing
        if (fEventTimer >= 0)
        {
            // Locks the character onto player
            transform.parent.transform.LookAt(playerTransform.position);
            // fEventTimer starts at 0, so the first frame also counts as a lock-on frame.
            fEventTimer -= Time.deltaTime;
        }
        else
        {
            if (bGruntOnThrow)
            {
                // Play grunt sound
                bGruntOnThrow = false;
                // Plays once, on the first frame after the 0.75-second lock-on that follows a
                // throw.
                GetComponent<AudioSource>().Play();
            }         
        }



        // Process target search and movement
        if (Time.time > fLastFetchTarget + fThrowerFetchTargetInterval || !bThrownOnce)
        {
            // Before the first throw the bThrownOnce term makes this run every frame.
            if (!bAllowThrowing)
            {
                // Disabling the component stops any later frames; returning stops this one.
                enabled = false;
                return;
            }


            fLastFetchTarget = Time.time;

            if (transformThrowableTarget == null)
            {
                // Find the closest available enemy within throwable distance to throw
                GameObject[] arrGos = GameObject.FindGameObjectsWithTag("ThrowableEnemy");
                // Only enemies closer than 40 units are considered.
                float fShortestDistance = 40f;  // Fetch distance preset here
                float fCalculatedDistance = 0;

                for (int i = 0; i < arrGos.Length; i++)
                {
                    fCalculatedDistance = Vector3.Distance(transform.position, arrGos[i].transform.position);

                    // Each closer candidate that is not already in flight replaces the last, so
                    // the nearest one wins.
                    if (fCalculatedDistance < fShortestDistance && !arrGos[i].GetComponent<EnemyBehaviour>().bThrowInitialised)
                    {
                        fShortestDistance = fCalculatedDistance;
                        transformThrowableTarget = arrGos[i].transform;
                    }
                }

                // Call to player
                if (transformThrowableTarget == null && playerMovement != null)
                {
                    // Handle some rare occation when agent is still processing a position and fell off the map
                    if (agentThisAgent.isOnNavMesh)
                    {
                        // With no target found, the thrower walks at the player instead.
                        agentThisAgent.SetDestination(playerTransform.position);
                    }
                    else if (GameOverseer.bIsDebugging)
                    {
                        Debug.Log("ERROR :: Enemy AI could not locate player object");
                    }                    
                }
            }
            else
            {
                if (throwTargetBehaviour == null)
                {
                    throwTargetBehaviour = transformThrowableTarget.GetComponent<EnemyBehaviour>();
                }
                else
                {
                    // Within 10 units the target is thrown; farther away the target walks to the
                    // thrower and the thrower walks to the target.
                    if (Vector3.Distance(transform.position, transformThrowableTarget.position) < 10f)
                    {
                        ThrowTarget();
                    }
                    else
                    {
                        // A false answer means the target's agent is off, so the thrower neither
                        // moves nor drops it this tick.
                        if (throwTargetBehaviour.MoveToThrower(transform.position))
                        {
                            // Handle some rare occation when agent is still processing a position and fell off the map
                            if (agentThisAgent.isOnNavMesh)
                            {
                                agentThisAgent.SetDestination(transformThrowableTarget.position);
                            }
                            else
                            {
                                // An off-navmesh thrower drops its target so the next tick
                                // searches afresh.
                                throwTargetBehaviour = null;
                                transformThrowableTarget = null;
                            }
                        }
                    }
                }
            }
        }

        // Above 1 unit per second of agent speed, the walk animation plays.
        if (Vector3.Distance(agentThisAgent.velocity, Vector3.zero) > 1)
        {
            anim.SetBool("bIsMoving", true);
        }
        else
        {
            anim.SetBool("bIsMoving", false);
        }
    }

    private void ThrowTarget()
    {
        anim.SetTrigger("trigThrowEnemy");
        transform.parent.transform.LookAt(playerTransform.position);
        // The target takes over from here, following its own hold-then-fly phases.
        throwTargetBehaviour.GetThrownAtTarget(transformLocalThrowTargetPos);

        transformThrowableTarget = null;
        throwTargetBehaviour = null;

        // Next search waits cooldown plus interval: cooldown 2 gives 2.3 seconds.
        fLastFetchTarget = Time.time + fThrowCooldown;
        // Matches the lock-on window checked at the top of Update.
        fEventTimer = 0.75f;

        bThrownOnce = true;
        bGruntOnThrow = true;

    }

    protected override void OnTriggerEnter(Collider other)
    {                        
        if (other.tag == "Bullet")
        {
            other.gameObject.SetActive(false);

            // A killed thrower takes any chosen but unthrown target with it, and that target's
            // rewards are paid too.
            if (TakeDamage(other.GetComponent<Projectile>().fDamage))
            {
                if (transformThrowableTarget != null)
                {
                    transformThrowableTarget.GetComponent<EnemyBehaviour>().SelfDestruct();
                }

                SelfDestruct();
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
        else if (other.tag == "PiercingBullet")  // catch all for piercing enemies
        {
            if (TakeDamage(other.GetComponent<PiercingProjectile>().fDamage))
            {
                if (transformThrowableTarget != null)
                {
                    transformThrowableTarget.GetComponent<EnemyBehaviour>().SelfDestruct();
                }

                SelfDestruct();
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
        else if (other.tag == "BulletSpecial" && other.GetComponent<GrenadeExplosion>())
        {
            if (TakeDamage(other.GetComponent<GrenadeExplosion>().fDamage))
            {
                if (transformThrowableTarget != null)
                {
                    // Under an explosion both die at the reduced coin rate.
                    transformThrowableTarget.GetComponent<EnemyBehaviour>().SelfDestructPartialPoints(fDivisionModifierOnExplosionDeath);
                }

                SelfDestructPartialPoints(fDivisionModifierOnExplosionDeath);
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
    }
}
