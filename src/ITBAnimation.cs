/*
 * Playback contract that addresses ToonBoomAnimation states by an index below StateCount. A state
 * can be played, cross-faded or queued, optionally with a Mode, or posed at a given progress.
 * Implementers also expose the current state, frame rate, tint, visibility and an event carrying
 * an int.
 */
using UnityEngine;
using System;


public interface ITBAnimation
{
    ToonBoomAnimation.State crossFade(int index, float time = 0.3f);

    ToonBoomAnimation.State crossFade(int index, ToonBoomAnimation.Mode mode, float time);

    ToonBoomAnimation.State playAmination(int index);

    ToonBoomAnimation.State playAmination(int index, ToonBoomAnimation.Mode mode);


    void clearQueue();
    ToonBoomAnimation.State addToQueue(int index);
    ToonBoomAnimation.State addToQueue(int index, ToonBoomAnimation.Mode mode);


    int StateCount { get; }
    ToonBoomAnimation.State animAt(int index);

    TBData.AnimationInfo animInfo { get; }

    ToonBoomAnimation.State currentState { get; }
    event Action<int> onAnimEvent;

    float FrameRate { get; }

    Color Color { get; set; }

    bool isVisible();

    void setPose(int animIndex, float progress);
}
