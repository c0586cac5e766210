/*
 * Runs a suicide zombie that chases the player like the other walkers but, once close enough, arms
 * and blows up instead of touching. Update stops entirely after arming. Otherwise it runs the same
 * hold-and-fly throw and path refresh, sets the move animation, and checks player distance every
 * fWaitForDistanceCheck seconds. Detonation runs on a 0.75-second delay and removes the enemy
 * without reward or kill count. Bullets and grenades still kill it through the base methods, and
 * player contact has no branch here.
 */
using UnityEngine;

public class Enemy_ZombieExplosive : EnemyBehaviour
{
    float fLastFetchTarget = 0f;
    /// <summary>
    /// Seconds between player distance checks; zero checks every frame.
    /// </summary>
    public float fWaitForDistanceCheck;
    float fLastDistanceCheck = 0f;
    /// <summary>
    /// World-unit radius that starts arming.
    /// </summary>
    public int iTriggerDistance;
    bool bIsDetonating = false;
    public GameObject gameobjDetonation;

    [SerializeField] Animator anim = null;


    void Update()
    {
        if (bIsDetonating)
        {
            // Also freezes the throw and path logic, so an enemy arming mid-flight stays where it
            // is.
            return;    // Near detination, stop all actions
        }


        if (bThrowInitialised)
        {
            // Added delay time to let player see enemy first before being thrown
            if (fEventTimer >= 0)
            {
                if (transformThrowTargetPos != null)
                {
                    transform.parent.rotation = transformThrowTargetPos.rotation;
                    transform.parent.position = transformThrowTargetPos.position;
                }

                fEventTimer -= Time.deltaTime;
                return;
            }
            else
            {
                // One time record of where the throw will start to move to
                if (vect3ThrowDestPos == Vector3.zero)
                {
                    // Destination is fixed once, when the hold ends, from the player's position
                    // then.
                    vect3ThrowDestPos = playerTransform.position;
                }

                if (!bIsShadowActive)
                {
                    transform.parent.Find("Shadow").gameObject.SetActive(true);
                    bIsShadowActive = true;
                }

                transform.parent.LookAt(vect3ThrowDestPos);
                // Distance per frame is speed times frame time, e.g. 115 × 0.02 = 2.3 units at 50
                // frames per second.
                transform.parent.Translate(Vector3.forward * fSpeedOfThrow * Time.deltaTime);

                // When about to land
                if (Vector3.Distance(transform.position, vect3ThrowDestPos) < 3f)
                {
                    // Landing hands control back to the agent and resets the destination marker.
                    bThrowInitialised = false;
                    agentThisAgent.enabled = true;
                    transform.parent.transform.position = vect3ThrowDestPos;
                    vect3ThrowDestPos = Vector3.zero;
                }
            }
        }
        else
        {
            // Process player target fetch and movement
            if (!bIsSelectedForThrow && Time.time > fLastFetchTarget + fFetchTargetInterval)
            {
                if (playerMovement != null)
                {
                    // Handle some rare occation when agent is still processing a position and fell off the map
                    if (agentThisAgent.isOnNavMesh)
                    {
                        // Skipped while the agent is off the navmesh, since SetDestination needs a
                        // placed agent.
                        agentThisAgent.SetDestination(playerTransform.position);
                    }
                    else if (GameOverseer.bIsDebugging)
                    {
                        Debug.Log("ERROR :: Enemy AI could not locate player object");
                    }
                }

                fLastFetchTarget = Time.time;
            }
        }

        // Moving means agent speed above 1 unit per second.
        if (Vector3.Distance(agentThisAgent.velocity, Vector3.zero) > 1)
        {
            anim.SetBool("bIsMoving", true);
        }
        else
        {
            anim.SetBool("bIsMoving", false);
        }

        // Process distance check between player and self
        if (Time.time > fLastDistanceCheck + fWaitForDistanceCheck)
        {
            // With iTriggerDistance 6 and the player 5.5 units away, arming starts; at 7 units the
            // next check waits another interval.
            if (Vector3.Distance(transform.position, playerTransform.position) < iTriggerDistance)
            {
                ReadyDetonation();
            }
            else
            {
                fLastDistanceCheck = Time.time;
            }
        }
    }

    private void ReadyDetonation()
    {
        bIsDetonating = true;
        agentThisAgent.enabled = false;
        anim.SetBool("bIsArming", true);
        // Invoke finds Detonate by its string name, so renaming that method silently stops the
        // explosion.
        Invoke("Detonate", 0.75f);   
    }

    private void Detonate()
    {
        Instantiate(gameobjDetonation, transform.position, Quaternion.identity);
        UIManager.instance.ScreenShake(1);
        // Detonating pays nothing and does not raise the kill counter.
        SelfDestructNoReward();
    }


    // Collision detection handler
    protected override void OnTriggerEnter(Collider other)
    {
        // Plain bullets disappear on hit; piercing ones are left active.
        if (other.tag == "Bullet")
        {
            other.gameObject.SetActive(false);

            if (TakeDamage(other.GetComponent<Projectile>().fDamage))
            {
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
                // Grenade deaths pay coins divided by the explosion modifier.
                SelfDestructPartialPoints(fDivisionModifierOnExplosionDeath);
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
    }
}
