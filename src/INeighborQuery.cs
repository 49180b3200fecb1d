/*
 * Declares a search for enemies within a radius, written into a caller-supplied list.
 */
using System.Collections.Generic;
using UnityEngine;

public interface INeighborQuery
{
    int QueryNeighbors(Enemy self, Vector2 planarPos, float radius, List<Enemy> buffer);
}
