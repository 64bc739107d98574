/*
 * Holds the top three rows of a Unity Matrix4x4 and drops the bottom row. The constructor copies
 * the twelve entries field by field, keeping each one's row and column.
 */
using UnityEngine;

public struct Matrix3x4 {
    public float m00;
    public float m01;
    public float m02;
    public float m03;
    public float m10;
    public float m11;
    public float m12;
    public float m13;
    public float m20;
    public float m21;
    public float m22;
    public float m23;

    public Matrix3x4(Matrix4x4 m) {
        m00 = m.m00;
        m01 = m.m01;
        m02 = m.m02;
        m03 = m.m03;
        m10 = m.m10;
        m11 = m.m11;
        m12 = m.m12;
        m13 = m.m13;
        m20 = m.m20;
        m21 = m.m21;
        m22 = m.m22;
        m23 = m.m23;
    }
}
