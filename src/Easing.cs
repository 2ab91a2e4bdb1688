/*
 * Computes eased values between a start and an end for floats, Vector2 and Vector3, given the
 * elapsed time and a total duration. Each public method only fixes an exponent (2, 3 or 4) and
 * forwards to one of three private shapes. Ease-in raises the normalized time to that power.
 * Ease-out mirrors it so the change slows toward the end. Ease-in-out runs each shape over half
 * the duration. Nothing is kept between calls, so callers pass the elapsed time on every frame and
 * get the value for that instant.
 */
using UnityEngine;

/// <summary>
/// Time is expected to lie between 0 and duration, and no method clamps it. A zero duration leads
/// to a division by zero.
/// </summary>
public static class Easing
{
    // Vector functions (Vector3)
    public static Vector3 QuadraticEaseOut(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        // The last argument is the exponent: 2 in the Quadratic methods, 3 in the Cubic ones and 4
        // in the Quartic ones. A higher value gives a sharper curve.
        return EaseOut(currentTime, startValue, endValue, duration, 2);
    }

    public static Vector3 QuarticEaseOut(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 4);
    }

    public static Vector3 CubicEaseOut(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 3);
    }

    // Vector functions (Vector2)
    public static Vector2 QuadraticEaseOut(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 2);
    }

    public static Vector2 QuarticEaseOut(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 4);
    }

    public static Vector2 CubicEaseOut(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 3);
    }

    // Percent functions
    public static float QuadraticEaseOut(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 2);
    }

    public static float QuarticEaseOut(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 4);
    }

    public static float CubicEaseOut(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseOut(currentTime, startValue, endValue, duration, 3);
    }

    // Vector functions (Vector3)
    public static Vector3 QuadraticEaseIn(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 2);
    }

    public static Vector3 QuarticEaseIn(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 4);
    }

    public static Vector3 CubicEaseIn(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 3);
    }

    // Vector functions (Vector2)
    public static Vector2 QuadraticEaseIn(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 2);
    }

    public static Vector2 QuarticEaseIn(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 4);
    }

    public static Vector2 CubicEaseIn(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 3);
    }

    // Percent functions
    public static float QuadraticEaseIn(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 2);
    }

    public static float QuarticEaseIn(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 4);
    }

    public static float CubicEaseIn(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseIn(currentTime, startValue, endValue, duration, 3);
    }

    // Vector functions (Vector3)
    public static Vector3 QuarticEaseInOut(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        return EaseInOut(currentTime, startValue, endValue, duration, 4);
    }

    public static Vector3 CubicEaseInOut(float currentTime, Vector3 startValue, Vector3 endValue, float duration)
    {
        return EaseInOut(currentTime, startValue, endValue, duration, 3);
    }

    // Vector functions (Vector2)
    public static Vector2 QuarticEaseInOut(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseInOut(currentTime, startValue, endValue, duration, 4);
    }

    public static Vector2 CubicEaseInOut(float currentTime, Vector2 startValue, Vector2 endValue, float duration)
    {
        return EaseInOut(currentTime, startValue, endValue, duration, 3);
    }

    // Percent functions
    public static float QuarticEaseInOut(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseInOut(currentTime, startValue, endValue, duration, 4);
    }

    public static float CubicEaseInOut(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseInOut(currentTime, startValue, endValue, duration, 3);
    }

    public static float QuadraticEaseInOut(float currentTime, float startValue, float endValue, float duration)
    {
        return EaseInOut(currentTime, startValue, endValue, duration, 2);
    }

    /// <summary>
    /// Ease-in-out: the first half of the duration eases in toward half the change, and the second
    /// half eases out toward the full change. The two halves meet at exactly half the change.
    /// </summary>
    static Vector3 EaseInOut(float currentTime, Vector3 startValue, Vector3 endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        // Rescales time so that 0..duration maps to 0..2; values below 1 fall in the first half.
        currentTime /= duration / 2;
        if (currentTime < 1)
            return totalValue / 2 * Mathf.Pow(currentTime, pow) + startValue;

        // Shifts the second half to the range -1..0, so the end of the duration lands on t = 0.
        currentTime -= 2;
        // An odd power of a negative t is negative and an even power is positive, so the sign
        // keeps the curve rising in both cases. With an even power the next line gives change/2·(2
        // - t^pow); with an odd power it gives change/2·(t^pow + 2). At t = -1 both give change/2.
        int sign = pow % 2 == 0 ? -1 : 1;
        // Example, change of 10 from 0 over duration 4 at time 3: t becomes 1.5, then -0.5.
        // Quartic gives -5·(0.0625 - 2) = 9.6875, and cubic gives 5·(-0.125 + 2) = 9.375. At t = 0
        // both give the full change.
        return sign * totalValue / 2 * (Mathf.Pow(currentTime, pow) + sign * 2) + startValue;
    }

    static Vector2 EaseInOut(float currentTime, Vector2 startValue, Vector2 endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        // Same steps as the Vector3 overload, applied to each component through the vector
        // operators.
        currentTime /= duration / 2;
        if (currentTime < 1)
            return totalValue / 2 * Mathf.Pow(currentTime, pow) + startValue;

        currentTime -= 2;
        int sign = pow % 2 == 0 ? -1 : 1;
        return sign * totalValue / 2 * (Mathf.Pow(currentTime, pow) + sign * 2) + startValue;
    }

    static float EaseInOut(float currentTime, float startValue, float endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        // Same scaling as the vector overloads; the Vector3 version has the traced numbers.
        currentTime /= duration / 2;
        if (currentTime < 1)
            return totalValue / 2 * Mathf.Pow(currentTime, pow) + startValue;

        currentTime -= 2;
        int sign = pow % 2 == 0 ? -1 : 1;
        return sign * totalValue / 2 * (Mathf.Pow(currentTime, pow) + sign * 2) + startValue;
    }

    // Vector functions (Vector3)
    static Vector3 EaseIn(float currentTime, Vector3 startValue, Vector3 endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        currentTime /= duration;

        // Result is the change times (time/duration)^pow plus the start. Example, cubic from 0 to
        // 8 over duration 4 at time 2: 0.5^3 = 0.125, which gives 1. Progress starts slowly and
        // reaches the full change at time = duration.
        return totalValue * Mathf.Pow(currentTime, pow) + startValue;
    }

    // Vector functions (Vector2)
    static Vector2 EaseIn(float currentTime, Vector2 startValue, Vector2 endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        currentTime /= duration;

        return totalValue * Mathf.Pow(currentTime, pow) + startValue;
    }

    // Percent function
    static float EaseIn(float currentTime, float startValue, float endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        currentTime /= duration;


        return totalValue * Mathf.Pow(currentTime, pow) + startValue;
    }

    // Vector function (Vector3)
    static Vector3 EaseOut(float currentTime, Vector3 startValue, Vector3 endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        currentTime /= duration;
        // Turns elapsed progress into the remaining fraction. Raising it to the power and
        // subtracting from 1 makes the curve fast at first and flat at the end.
        currentTime = 1 - currentTime;

        // Example, quadratic from 0 to 10 over duration 2 at time 1: the remaining fraction is
        // 0.5, and 0.5^2 = 0.25, so the result is 10·0.75 = 7.5. At time 0 it returns the start,
        // and at time = duration it returns the end.
        return totalValue * (-Mathf.Pow(currentTime, pow) + 1) + startValue;
    }

    // Vector function (Vector2)
    static Vector2 EaseOut(float currentTime, Vector2 startValue, Vector2 endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        currentTime /= duration;
        currentTime = 1 - currentTime;

        return totalValue * (-Mathf.Pow(currentTime, pow) + 1) + startValue;
    }

    // Percent function
    static float EaseOut(float currentTime, float startValue, float endValue, float duration, int pow)
    {
        var totalValue = endValue - startValue;

        currentTime /= duration;
        currentTime = 1 - currentTime;

        return totalValue * (-Mathf.Pow(currentTime, pow) + 1) + startValue;
    }
}
