/*
 * Describes a level as timed ball spawns, or in survival mode as an endless queue refilled from
 * random base levels. Normal levels are sorted by time and read by index. A survival level keeps
 * the ball for the current index at the queue head, with that index in levelID; moving to the next
 * index dequeues the head, and an emptied queue is refilled from a random base level scaled by a
 * speed multiplier, shifted past the last ball and possibly reversed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TOLevelData
{
    [Serializable]
    public class BallSpawnInfo
    {
        /// <summary>
        /// Times are seconds compared against TOPlatform's running clock; a negative jumpPeriod
        /// marks a reversed ball and practicalPeriod is its magnitude.
        /// </summary>
        public float time;
        public float heightAmount = 1.0f;
        public float jumpPeriod = 2.0f;

        public BallSpawnInfo(BallSpawnInfo source)
        {
            this.time = source.time;
            this.heightAmount = source.heightAmount;
            this.jumpPeriod = source.jumpPeriod;
        }
        public BallSpawnInfo()
        {

        }
        internal BallSpawnInfo modified(float timeOffset, float speed, bool reversed)
        {
            BallSpawnInfo ret = new BallSpawnInfo();
            // Speed compresses the timeline: offset 10, time 4 and speed 2 give 12, and period 2
            // becomes 1, or -1 when reversed.
            ret.time = timeOffset + time / speed;
            ret.heightAmount = heightAmount;
            ret.jumpPeriod = jumpPeriod / speed;
            if (reversed)
            {
                ret.jumpPeriod *= -1;
            }
            return ret;
        }

        public float practicalPeriod { get { return Math.Abs(jumpPeriod); } }
        public bool isReversed { get { return jumpPeriod < 0; } }
    }



    public BallSpawnInfo[] ballsInfos;

    private Queue<BallSpawnInfo> survivalInfos;
    public bool isSurvival;
    public int levelID;
    private System.Random random;
    public string note;
    public int levelCount
    {
        get
        {
            // int.MaxValue keeps TOPlatform's nextBallIndex from reaching the end, so a survival
            // level never finishes by running out.
            if (isSurvival)
                return int.MaxValue;
            return ballsInfos.Length;
        }
    }

    public void sortBalls()
    {
        if (isSurvival)
            return;
        Array.Sort(ballsInfos, (b1, b2) =>
        {
            // Returns the sign of the float difference rather than a truncated int, so gaps under
            // one second still order.
            var diff = b1.time - b2.time;
            if (diff == 0)
                return 0;
            return diff > 0 ? 1 : -1;
        });
    }


    internal TOLevelData.BallSpawnInfo getBallInfo(int nextBallIndex, float time, bool hardMode)
    {
        if (isSurvival)
        {
            // Repeated requests for the current index return the head without consuming it.
            if (nextBallIndex == levelID)
            {
                return survivalInfos.Peek();
            }
            // Any index other than the current one or the next returns null.
            if (this.levelID + 1 != nextBallIndex)
                return null;
            this.levelID = nextBallIndex;
            var ballInfo = survivalInfos.Dequeue();
            if (survivalInfos.Count == 0)
            {
                // 1 period is spare
                var newTime = ballInfo.time + 2 * ballInfo.practicalPeriod;

                var survivalSource = TOGameValues.Shared.survivalBaseChallenges;
                var param = TOGameValues.Shared.survivalParameters;

                var newLevel = survivalSource.levels[UnityEngine.Random.Range(0, survivalSource.levels.Length)];
                var speed = param.timeToMultiplier(time, hardMode);

                var innerBallInfo = newLevel.ballsInfos[0];
                // With the last ball at time 10 and period 2, newTime is 14 and maxTime 15; a
                // first new ball of period 2 at speed 1 gives minTime 15, and since 14.7 < 15,
                // newTime becomes 14 + 0 + 0.3 = 14.3. Only newTime moves; minTime and maxTime are
                // not recomputed.
                var minTime = newTime + 0.5f * innerBallInfo.practicalPeriod / speed;
                const float minimumDelay = 0.3f;
                var maxTime = newTime + ballInfo.practicalPeriod * 0.5f;
                if (minTime - minimumDelay < maxTime)
                {
                    newTime += maxTime - minTime + minimumDelay;
                }

                // Direction comes from the seeded random, while the base level above is picked
                // with UnityEngine.Random.
                var isReversed = random.Next(2) == 0;
                for (int i = 0; i < newLevel.levelCount; i++)
                {
                    BallSpawnInfo b = newLevel.ballsInfos[i];
                    b = b.modified(newTime, speed, isReversed);
                    survivalInfos.Enqueue(b);
                }
            }
            return survivalInfos.Peek();
        }
        else
        {
            return ballsInfos[nextBallIndex];
        }
    }

    internal static TOLevelData createSurvival()
    {
        return createSurvival(UnityEngine.Random.Range(0, int.MaxValue));
    }

    internal static TOLevelData createSurvival(int seed)
    {
        var ret = new TOLevelData();
        ret.isSurvival = true;
        // levelID -1 makes index 0 count as the next index, so the first request dequeues the
        // placeholder and triggers the first refill.
        ret.levelID = -1;
        ret.random = new System.Random(seed);
        ret.survivalInfos = new Queue<BallSpawnInfo>();

        // Zero time and period make that first refill start at time 0, plus any minimum-delay
        // shift.
        var b = new BallSpawnInfo();
        b.time = 0;
        b.jumpPeriod = 0;
        ret.survivalInfos.Enqueue(b);
        return ret;
    }
}
