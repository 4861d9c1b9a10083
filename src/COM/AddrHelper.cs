/*
 * Converts a rectangle of wall positions, given as two hex corner strings, into a list of address
 * rectangles that cover the same screens once each position is mapped through lstAddress. The
 * range method maps every position and marks the result in a 15 by 15 grid. It then repeatedly
 * takes the first run of marked columns in a row, stretches it down over following rows that have
 * the identical run, records it as a corner pair and clears it. This repeats until a whole pass
 * finds no marked cell.
 */
using System.Collections.Generic;
using System.Linq;
using VWC.DB;

namespace VWC.COM
{
    public class AddrHelper
    {
        /// <summary>
        /// When this is null or has no matching entry, a position maps to itself.
        /// </summary>
        public List<DBScreenAddr.AddrConfig> lstAddress;
        
        /// <summary>
        /// These hold the result of the last single-position lookup, which the range method reads
        /// right after each call.
        /// </summary>
        public int AddrX;
        public int AddrY;


        public void getAddr(int x, int y)
        {
            AddrX = x;
            AddrY = y;
            if (lstAddress == null)
                return;
            foreach (DBScreenAddr.AddrConfig itm in lstAddress)
            {
                if (itm.X == x && itm.Y == y)
                {
                    AddrX = itm.addrX;
                    AddrY = itm.addrY;
                    return;
                }
            }
        }

        /// <summary>
        /// Only the first two characters of each corner are read, as X then Y, so "1A" gives X 1
        /// and Y 10. With no table, "11" to "22" marks cells [0,0], [0,1], [1,0] and [1,1]. Rows 0
        /// and 1 share run 0..1 and row 2 is empty, so the result is the single entry "11,22".
        /// </summary>
        public string[] getAddr(string frmHex, string toHex)
        {
            List<string> back = new List<string>();
            int frmX = getValFrmHex(frmHex.Substring(0,1));
            int frmY = getValFrmHex(frmHex.Substring(1, 1));

            int toX = getValFrmHex(toHex.Substring(0, 1));
            int toY = getValFrmHex(toHex.Substring(1, 1));

            int[,] Matrix=new int[15,15];
            for (int i = frmX; i <= toX; i++)
                for (int j = frmY; j <= toY; j++)
                {
                    getAddr(i, j);
                    // Mapped values must lie in 1..15, because 0 or anything above 15 indexes
                    // outside the grid and throws.
                    Matrix[AddrX-1, AddrY-1] = 1;
                }
            //row连接相同的column合并
            int finCount=0;
            // finCount counts the rows that had no run in this pass. A row holding two separate
            // runs gives up only its first run per pass, so the loop ends only after a pass in
            // which all 15 rows are empty.
            while (finCount != Matrix.GetLength(0))
            {
                finCount=0;
                for (int i = 0; i < Matrix.GetLength(0); i++)
                {
                    int cF, ct;
                    int rowT = getConnectedRow(Matrix, i, out cF, out ct);
                    if (cF == -1)
                    {
                        finCount++;
                        continue;
                    }
                    // Each corner is row then column, 1-based, in hex, top-left first: rows 0..1
                    // with columns 2..4 become "13,25".
                    string one = string.Format("{0},{1}", getHexFrmVal(i + 1) + getHexFrmVal(cF+1), getHexFrmVal(rowT + 1)+getHexFrmVal(ct+1));
                    back.Add(one);
                    // Clearing the rectangle stops the later rows of this pass from seeing the
                    // same run and emitting it again.
                    clearMatrix(ref Matrix, i, rowT, cF, ct);
                }
            }
            return back.ToArray();
 
        }


        void clearMatrix(ref int[,] m, int rowFrm, int rowTo, int frm, int to)
        {
            for (int i = rowFrm; i <= rowTo; i++)
                for (int j = frm; j <= to; j++)
                    m[i, j] = 0;
       
        }

        /// <summary>
        /// Returns the last row, going down from row, whose first run has exactly the same start
        /// and end as row's own; frm and to give that run. An empty row gives -1 for all three.
        /// </summary>
        int getConnectedRow(int[,] m, int row, out int frm, out int to)
        {
            int l, t;
            int l1 = 0, t1 = 0;
            getConnected(m, row, out l, out t);
            frm = l;
            to = t;
            if (l == -1)
                return -1;
            // The walk stops at the first row with a different run or none; past the grid
            // getConnected reports -1, so it never indexes outside the array.
            do
            {
                row = row + 1;
                getConnected(m, row, out l1, out t1);
            }
            while (l == l1 && t == t1 && l1 != -1);
            return row - 1;
        }

        /// <summary>
        /// Finds only the first contiguous run of non-zero cells, as column indexes, so 0,1,1,0,1
        /// gives 1 and 2. A row outside the grid, or one with no marked cell, leaves both values at
        /// -1.
        /// </summary>
        void getConnected(int[,] m, int row,  out int frm, out int to)
        {
            frm = -1;
            to = -1;
            if(row>= m.GetLength(0))
                return;

            for (int i = 0; i < m.GetLength(1); i++)
            {
                if (m[row, i] == 0)
                {
                    if(frm!=-1)
                        break;
                }
                else
                {
                    if (frm == -1)
                        frm = i;
                    to = i;
            }
        }
        }

        int getConnectedTo(int[,] m, int row, int frm)
        {
            for (int i = frm-1; i < m.GetLength(1); i++)
                if(m[row-1,i]==0)
                    return i;
            return frm;
        }

        /// <summary>
        /// Parses hex without a prefix, so "F" gives 15; a non-hex string throws.
        /// </summary>
        public int getValFrmHex(string hex)
        {
            return int.Parse(hex, System.Globalization.NumberStyles.HexNumber);
        }

        /// <summary>
        /// Produces uppercase hex with no padding, so 10 gives "A" and 16 gives "10".
        /// </summary>
        public string getHexFrmVal(int val)
        {
            return val.ToString("X");
        }
    }
}
