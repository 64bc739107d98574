/*
 * Measures real time between start and endAndAdd and sums it into onFly. increaseCount folds that
 * sum into the smoothed time.
 */
using UnityEngine;

public struct TimeTest {
    public float time;
    float onFly;
    float timer;

    public void addTime(float time) {
        onFly += time;
    }

    public void increaseCount() {
        // Moves time 5% toward the sum: time 1.0 and a sum of 2.0 give 1.05, and the sum then
        // restarts at 0.
        time += (onFly - time) * 0.05f;
        onFly = 0;
    }

    public void start() {
        timer = Time.realtimeSinceStartup;
    }

    public void endAndAdd() {
        timer = Time.realtimeSinceStartup - timer;
        addTime(timer);
    }

    public override string ToString() {
        return time.ToString("0.000000000");
    }
}
