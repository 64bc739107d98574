/*
 * Builds items on demand by index, names them, reports the count and prepares beforehand.
 */
using UnityEngine;

public interface SBItemGeneratorInterface
{
    SBItemInterface generateItem(int index);

    string getItemName(int index);

    int itemCount { get; }

    void prepare();
}
