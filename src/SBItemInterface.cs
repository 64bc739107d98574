/*
 * An item that can be prepared, tinted and positioned through its Transform.
 */
using UnityEngine;

public interface SBItemInterface
{
    void prepare();

    Transform Tr { get; }

    void setColor(Color color);
}
