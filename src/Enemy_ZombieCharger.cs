/*
 * Drives a charging zombie that walks at the player and kills or costs a power-up on contact. Each
 * frame it either plays out a throw or refreshes its path at the shared interval, then sets the
 * move animation from agent speed and nudges itself back when crowding the player. A throw has two
 * phases: a hold at the thrower's hand point until fEventTimer runs out, then a straight flight to
 * where the player stood when the hold ended. Collisions route through the base TakeDamage and
 * SelfDestruct methods.
 */
using UnityEngine;

public class Enemy_ZombieCharger : EnemyBehaviour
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
                if (transformThrowTargetPos != null)
                {
                    // While held, the enemy copies the hand point each frame, so it moves with the
                    // thrower.
                    transform.parent.rotation = transformThrowTargetPos.rotation;
                    transform.parent.position = transformThrowTargetPos.position;
                }

                fEventTimer -= Time.deltaTime;
                // Returning skips the animation and back-off steps for the whole hold.
                return;
            }
            else
            {
                // One time record of where the throw will start to move to
                if (vect3ThrowDestPos == Vector3.zero)
                {
                    // Vector3.zero marks "not yet recorded", so the target is the player's
                    // position at the moment the hold ends.
                    vect3ThrowDestPos = playerTransform.position;
                }

                if (!bIsShadowActive)
                {
                    transform.parent.Find("Shadow").gameObject.SetActive(true);
                    bIsShadowActive = true;
                }

                transform.parent.LookAt(vect3ThrowDestPos);
                // At 115 units per second and 60 frames per second a step is about 1.9 units, well
                // under the 6-unit width of the landing sphere, so the flight cannot skip past it.
                transform.parent.Translate(Vector3.forward * fSpeedOfThrow * Time.deltaTime);

                // When about to land
                if (Vector3.Distance(transform.position, vect3ThrowDestPos) < 3f)
                {
                    // Landing restores normal pathing and clears the marker so a later throw
                    // records a new destination.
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
                // The timer below advances even when no player is known, so a null player costs
                // one interval.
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

                fLastFetchTarget = Time.time;
            }
        }

        // Any speed above 1 unit per second counts as moving.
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
            // Every fifth frame, within 5 units of the player, the body steps 3 units back along
            // its own facing; playerMovement must be set or this line throws.
            transform.parent.Translate(0, 0, -3f);
        }
    }


    // Collision detection handler
    protected override void OnTriggerEnter(Collider other)
    {
        // Contact does nothing while the shield effect is already running. A ready shield or
        // revive is used up first, and only then does the death screen open.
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
                    // An enemy still in flight reports itself as thrown for the death screen.
                    sZombieType = "Zombie_Thrower";
                }
                else
                {
                    sZombieType = "Zombie_Charger";
                }

                UIManager.instance.TryActivatePlayerDeathReviveScreen(sZombieType);
            }
        }

        // Plain bullets are turned off on impact, while piercing ones carry on through.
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
                // Grenade kills pay reduced coins, as set by the shared explosion modifier.
                SelfDestructPartialPoints(fDivisionModifierOnExplosionDeath);
            }
            else
            {
                anim.SetTrigger("trigTookDamage");
            }
        }
    }
}
