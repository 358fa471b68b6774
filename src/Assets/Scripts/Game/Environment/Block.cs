using System;
using System.Collections.Generic;
using UnityEngine;

// An old-style block of barriers, placed on a child of the generators' parent.
// Rows: one string per row, the first spawned first, cells written like Generator.barriersConfig
// with the Spawner's codes (0 free, 1..99 barrier height, 100 free, 101 crystal, 201 moving, 301 moving forward,
// 401/402 teleport in/out, 501..503 bounce, 510..599 barrier with a crystal).
public class Block : MonoBehaviour
{
    public float Probability = 1f;
    public string[] Rows = new string[0];

    [NonSerialized]
    int[][] generated;

    // the widest row: fewer columns cannot hold the block
    public int MinColsWidth
    {
        get
        {
            int width = 0;
            for (int i = 0; i < Rows.Length; i++)
            {
                int cells = Rows[i].Split(',').Length;
                if (cells > width)
                    width = cells;
            }
            return width;
        }
    }

    public int Height
    {
        get { return generated != null ? generated.Length : Rows.Length; }
    }

    // the cells of a generated row, one per column
    public int[] this[int row]
    {
        get { return generated[row]; }
    }

    // Lays the rows out for colsInARow columns at a random column offset. Where two rows have no free
    // column in common the player has to change lane: freeRowsForTurnCount free rows are left between them.
    public void Generate(int colsInARow, int freeRowsForTurnCount)
    {
        int width = MinColsWidth;
        int offset = colsInARow > width ? Randomizer.Range(0, colsInARow - width + 1) : 0;

        var result = new List<int[]>(Rows.Length);
        int[] prev = null;
        for (int i = 0; i < Rows.Length; i++)
        {
            int[] row = new int[colsInARow];
            string[] cells = Rows[i].Split(',');
            for (int j = 0; j < cells.Length; j++)
            {
                int col = offset + j;
                if (col < colsInARow)
                    Int32.TryParse(cells[j].Trim(), out row[col]);
            }

            if (prev != null && !haveFreeColInCommon(prev, row))
            {
                for (int k = 0; k < freeRowsForTurnCount; k++)
                    result.Add(new int[colsInARow]);
            }

            result.Add(row);
            prev = row;
        }
        generated = result.ToArray();
    }

    bool haveFreeColInCommon(int[] a, int[] b)
    {
        for (int i = 0; i < a.Length; i++)
        {
            if (isFree(a[i]) && isFree(b[i]))
                return true;
        }
        return false;
    }

    bool isFree(int value)
    {
        return value == 0 || value == 100;
    }

    public override string ToString()
    {
        return name;
    }
}
