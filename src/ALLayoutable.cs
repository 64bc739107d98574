/*
 * Lets an object be laid out from ALLayoutArgs and expose its Transform.
 */
using UnityEngine;

public interface ALLayoutable {
    void layout(ALLayoutArgs args);
    Transform Tr {get;}    
}
