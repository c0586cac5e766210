/*
 * Controls the basic zombie: it walks to the player, can be picked up and thrown, and ends a run
 * or spends a power-up on contact. Update either runs the two-phase throw, first held at the
 * thrower's hand point and then flying to the player's recorded position, or refreshes the agent
 * path at the shared interval. It then drives the walk animation and backs off when within 5 units
 * of the player. Damage and death go through the base class methods.
 */
using UnityEngine;

public class Enemy_ZombieStandard : EnemyBehaviour
{ 
    float fLastFetchTarget = 0f;

    [SerializeField] Animator anim = null;

    void Update()
    {
        if (bThrowInitialised)
        {
            // Added delay time to let player see enemy first before being thrown
            if (fEventTimer >= 0)
            {
                // The hand point can be null, in which case the enemy just waits out the timer in
                // place.
                if (transformThrowTargetPos != null)
                {
                    transform.parent.rotation = transformThrowTargetPos.rotation;
                    transform.parent.position = transformThrowTargetPos.position;
                }

                fEventTimer -= Time.deltaTime;
                // During the hold nothing else in Update runs.
                return;
            }
            else
            {
                // One time record of where the throw will start to move to
                if (vect3ThrowDestPos == Vector3.zero)
                {
                    // Read once from the player when the hold ends; the flight then aims at that
                    // fixed point even if the player moves.
                    vect3ThrowDestPos = playerTransform.position;
                }

                if (!bIsShadowActive)
                {
                    transform.parent.Find("Shadow").gameObject.SetActive(true);
                    bIsShadowActive = true;
                }

                transform.parent.LookAt(vect3ThrowDestPos);
                // Translate moves along the parent's own forward axis, which LookAt just pointed
                // at the destination.
                transform.parent.Translate(Vector3.forward * fSpeedOfThrow * Time.deltaTime);

                // When about to land
                if (Vector3.Distance(transform.position, vect3ThrowDestPos) < 3f)
                {
                    // The 3-unit radius ends the flight and returns control to the navmesh agent.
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
                // The interval is skipped entirely while a thrower has this enemy selected.
                if (playerMovement != null)
                {
                    // Handle some rare occation when agent is still processing a position and fell off the map
                    if (agentThisAgent.isOnNavMesh)
                    {
                        agentThisAgent.SetDestination(playerTransform.position);
                    }
                    else if (GameOverseer.bIsDebugging)
                    {
                        Debug.Log("ERROR :: Enemy AI could not locate player object");
                    }
                }

                // Stamped even when no path was set, so retries follow the same 1.2-second
                // spacing.
                fLastFetchTarget = Time.time;
            }
        }

        // The walk animation plays above 1 unit per second of agent velocity.
        if (Vector3.Distance(agentThisAgent.velocity, Vector3.zero) > 1)
        {
            anim.SetBool("bIsMoving", true);
        }
        else
        {
            anim.SetBool("bIsMoving", false);
        }

        // Back off to buffer distance
        if (Time.frameCount % 5 == 1 && Vector3.Distance(transform.parent.position, playerMovement.transform.parent.position) < 5f)
        {
            // Runs on frames where frameCount mod 5 is 1 and the player is under 5 units away,
            // stepping 3 units back along local z.
            transform.parent.Translate(0, 0, -3f);
        }
    }

    // Collision detection handler
    protected override void OnTriggerEnter(Collider other)
    {
        // An active shield effect ignores contact; a ready shield, then a revive, is used before
        // the death screen opens.
        if (other.tag == "Player" && !PowerUp_Manager.instance.bShieldActivated)
        {
            if (PowerUp_Manager.instance.bShieldActive)
            {
                PowerUp_Manager.instance.UseShield();
                return;
            }
            else if (PowerUp_Manager.instance.bReviveActive)
            {
                PowerUp_Manager.instance.RevivePlayer();
                return;
            }
            else
            {
                string sZombieType = string.Empty;
                if (bThrowInitialised)
                {
                    sZombieType = "Zombie_Thrower";
                }
                else
                {
                    // Reported to the death screen for a walking standard zombie.
                    sZombieType = "Zombie_Standard";
                }

                UIManager.instance.TryActivatePlayerDeathReviveScreen(sZombieType);
            }
                        
        }

        if (other.tag == "Bullet")
        {
            // Plain bullets are deactivated on impact.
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
            // Piercing bullets stay active and can hit further enemies.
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
                // Grenade kills pay coins divided by the explosion modifier.
                SelfDestructPartialPoints(fDivisionModifierOnExplosionDeath);
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
    }
}
