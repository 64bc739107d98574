/*
 * Serializable state-machine data. States live in a list, and each state's outgoing connections
 * name their target state by its list index. Edits go through StateMachineData so those indices
 * stay valid: addConnection rejects self loops and a second connection to the same target, and
 * removeState deletes connections into the removed state and shifts higher target indices down by
 * one before removing the state from the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace StateMachine
{
    [Serializable]
    public class StateMachineData<T, K> 
        where T: State<K>
        where K: Connection
    {
        public string name;

        [SerializeField]
        private List<T> states;

        public StateMachineData()
        {
            this.states = new List<T>();
        }

        public State<K> addState(T state)
        {
            this.states.Add(state);
            return state;
        }

        /// <summary>
        /// Overwrites c.targetStateIndex with to. A from index outside the list makes the List
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        public bool addConnection(K c, int from, int to)
        {
            if(from == to)
            {
                return false;
            }

            if(states[from].getConnectionFotTarget(to) != null)
            {
                return false;
            }
            c.targetStateIndex = to;
            states[from].addConnection(c);
            return true;
        }

        public int Count
        {
            get
            {
                return states.Count;
            }
        }

        public State<K> this[int index]
        {
            get
            {
                return this.states[index];
            }
        }

        public bool removeConnection(int from, int to)
        {
            return states[from].removeConnection( to);
        }

        /// <summary>
        /// Example: with states 0 to 3, removing state 1 drops connections into 1 and turns targets
        /// of 2 and 3 into 1 and 2. The removed state's own connections leave with it.
        /// </summary>
        public void removeState(int index)
        {
            T state = states[index];
            for(int i = 0; i < states.Count; i++)
            {
                if(i == index)
                {
                    continue;
                }
                states[i].stateWillBeRemoved(index);
            }
            states.RemoveAt(index);
        }
    }

    [Serializable]
    public class State<K>
        where K: Connection
    {
        public string name;

        [SerializeField]
        private List<K> connections;

        public Rect EditorPosition;

        public State()
        {
            this.connections = new List<K>();
        }

        public void setName(string name)
        {
            this.name = name;
        }

        public int Count
        {
            get
            {
                return this.connections.Count;
            }
        }

        public K this[int index]
        {
            get
            {
                return connections[index];
            }
        }

        internal void addConnection(K c)
        {
            this.connections.Add(c);
        }

        /// <summary>
        /// Removes only the first match. addConnection keeps at most one connection per target, so
        /// that is the only match.
        /// </summary>
        internal bool removeConnection(int to)
        {
            for(int i = 0; i < this.connections.Count; i++)
            {
                if(this.connections[i].targetStateIndex == to)
                {
                    this.connections.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when nothing targets the given index, which the Connection class constraint
        /// allows.
        /// </summary>
        public K getConnectionFotTarget(int target)
        {
            for(int i = 0; i < connections.Count; i++)
            {
                if(connections[i].targetStateIndex == target)
                {
                    return connections[i];
                }
            }
            return null;
        }

        /// <summary>
        /// i is not advanced after a removal because RemoveAt shifts the next connection into slot
        /// i.
        /// </summary>
        internal void stateWillBeRemoved(int index)
        {
            int i = 0;
            while(i < connections.Count)
            {
                if(connections[i].targetStateIndex == index)
                {
                    connections.RemoveAt(i);
                }else
                {
                    if(connections[i].targetStateIndex > index)
                    {
                        connections[i].targetStateIndex--;
                    }
                    i++;
                }
            }
        }

        /// <summary>
        /// Puts the editor window back at a fixed spot and size: x 20, y 20, width 100, height 50.
        /// </summary>
        public void resetWindowPos()
        {
            EditorPosition = new Rect(20, 20, 100, 50);
        }

    }

    [Serializable]
    public class Connection
    {
        public string name;
        public int targetStateIndex;
    }
}
