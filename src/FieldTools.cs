/*
 * Provides grid helpers: the four orthogonal neighbours of a cell, those neighbours filtered by
 * item type, and a distance map across the field. GetSpreadPath uses GetValidLittleCross to step
 * outward from its target cells.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FieldTools {
    public static List<ItemCoords> GetValidLittleCross(ItemCoords center) {
        List<ItemCoords> coords = new List<ItemCoords> ();
        ItemCoords[] crossCoords = new ItemCoords[]{ center, center, center, center };

        // Each slot moves one step along a single axis, giving up, down, left and right; IsValid
        // then drops any that fall outside the field.
        crossCoords [0].I--;
        crossCoords [1].I++;
        crossCoords [2].J--;
        crossCoords [3].J++;

        foreach (ItemCoords coord in crossCoords) {
            if (coord.IsValid ()) {
                coords.Add (coord);
            }
        }
        return coords;
    }

    public static List<T> GetTypedLittleCross<T>(BaseItem[,] mainField, ItemCoords center) {
        List<T> coords = new List<T> ();
        List<ItemCoords> preValidCoords = GetValidLittleCross (center);
        foreach (ItemCoords coord in preValidCoords) {
            if (coord.IsValid () && mainField [coord.I, coord.J] != null 
                && mainField [coord.I, coord.J] is T) {
                // The cast goes through object because the compiler cannot convert BaseItem
                // directly to an unconstrained T.
                coords.Add ((T)(object)mainField [coord.I, coord.J]);
            }
        }
        return coords;
    }

    /// <summary>
    /// Breadth-first fill: walls become -10, unreached open cells stay -1, and every other cell
    /// holds its step count to the nearest target. For example, a target at (3,3) gives (3,4) 1 and
    /// (3,5) 2 if both are open.
    /// </summary>
    public static int[,] GetSpreadPath(BaseItem[,] mainField, ItemCoords[] targets) {
        int[,] distances = new int[ItemCoords.FIELD_SIZE, ItemCoords.FIELD_SIZE];

        Queue<ItemCoords> frontier = new Queue<ItemCoords>();

        //Okay, let's fill existing field with initial highlighting
        
        for (int i = 0; i < ItemCoords.FIELD_SIZE; i++) {
            for (int j = 0; j < ItemCoords.FIELD_SIZE; j++) {

                if (mainField [i, j] == null || mainField [i, j].Type == ItemType.WormFly || mainField [i, j].Type == ItemType.Empty)
                    distances[i, j] = -10; //wall
                else 
                    distances [i, j] = -1; //not analyzed yet
            }
        }
        foreach (ItemCoords target in targets) {

            // Targets get 0 even when they sit on a wall cell; an empty array leaves the map at
            // only -1 and -10.
            distances [target.I, target.J] = 0; //starting targets
            frontier.Enqueue (target);
        }

        //Now let's spread, remembering number we takes into process
        while (frontier.Count > 0) {
            ItemCoords rootItemCoords = frontier.Dequeue ();

            List<ItemCoords> neighborCoordsList = GetValidLittleCross (rootItemCoords);

            //For each free neighbor we set a highlighting value + 1
            foreach (ItemCoords neighborCoords in neighborCoordsList) {
                // A wall at -10 can never exceed a distance of at least 1, so this test never lets
                // the spread enter walls.
                if (distances [neighborCoords.I, neighborCoords.J] == -1 || 
                    distances[neighborCoords.I, neighborCoords.J] > distances[rootItemCoords.I, rootItemCoords.J] + 1) {
                    
                    distances [neighborCoords.I, neighborCoords.J] = distances [rootItemCoords.I, rootItemCoords.J] + 1;

                    frontier.Enqueue (neighborCoords);
                }
            }
        }
        return distances;
    }
}
