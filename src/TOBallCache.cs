/*
 * Hands out and takes back TOBall objects through an IndexedComponentCash under key 0, giving
 * generateBall to generateObject so it can instantiate the ball prefab.
 */
using UnityEngine;
using Collections;

public class TOBallCache
{
    IndexedComponentCash cash;
    public TOBallCache()
    {
        cash = new IndexedComponentCash(null);
    }
    private TOBall generateBall()
    {
        return ResourceCash.Cash.Instantiate.Trioo_Game_Prefabs__ball_prefab_TOBall();
    }
    public TOBall newBall()
    {
        return (TOBall)cash.generateObject(0, generateBall);
    }

    public void destroyBall(TOBall ball)
    {
        cash.deleteObject(0, 20, ball);
    }
}
