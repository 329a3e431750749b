/*
 * Combines and inverts packed masks stored as runs, where a positive entry is a run of that many
 * set elements and a negative one a run of unset elements. Exclude and Union walk both run arrays
 * together, compare cumulative run ends, and emit a new run each time the combined state flips.
 * Invert only negates runs. Bad input is logged and gives null.
 */
using System;
using System.Collections.Generic;

using ValleVik.Common;
using ValleVik.Image.Masks;

namespace ValleVik.Image.Masks
{
	/// <summary>
	/// Provides functions that perform operations on integer masks.
	/// </summary>
	public static class MaskUtils
	{
        /// <summary>
        /// NOTE! This function was not evaluated as the plugin used it was not part of the validated
        /// code! The exlusion behaviour was not expected use of the function - if use it with caution!
        /// </summary>
		public static PackedMask Exclude(IPackedMask sourcem, IPackedMask excludem)
		{
            int[] sm = sourcem.Mask;
            int[] em = excludem.Mask;

			if(sm == null || sm.Length == 0)
			{
                Logger.Log.Error("MaskCalculator.Exclude: Cannot exclude null or empty mask");
				return null;
			}
			if(em == null || em.Length == 0)
			{
                Logger.Log.Error("MaskCalculator.Exclude: Cannot exclude null or empty mask");
				return null;
			}
			
			// nv is the state of the run being built and ss its start, while n is how far input
			// has been consumed. An element stays set only if the source has it set and the
			// exclude mask does not.
			List<int> newRuns = new List<int>();
			bool sv, nv;
			sv = (sm[0] > 0) ? true : false;
			if(em[0] > 0)
				sv = false;

			nv = sv;

			int len = sm.Length;
			int elen = em.Length;
			int s = 0, e = 0, n = 0, ss = 0;
			int sp = 0, ep = 0, lastsp = 0, lastep = 0;

			// Each pass advances whichever current run ends first, or both if they end together.
			// Example: source [3,-2] and exclude [-1,4] flip to unset at position 1, emitting 1,
			// and the closing run from 1 to 5 is emitted as -4, giving [1,-4].
			while(s < len && e < elen)
			{
				sp = sm[s];
				ep = em[e];

                sv = (sp > 0) ? true : false;
                if(ep > 0)
					sv = false;
				
				if(nv != sv)
				{
					if(nv)
					{
						newRuns.Add(n - ss);
					}
					else
					{
						newRuns.Add(ss - n);
					}
					ss = n;
					nv = sv;
				}

				if(sp < 0)
					sp = 0 - sp;
				if(ep < 0)
					ep = 0 - ep;

				sp = sp + lastsp;
				ep = ep + lastep;
				if(sp < ep)
				{
					s++;
					lastsp = sp;
					n = lastsp;
				}
				else if(sp > ep)
				{
					e++;
					lastep = ep;
					n = lastep;
				}
				else
				{
					s++;
					lastsp = sp;
					n = lastsp;
					e++;
					lastep = ep;
				}
			}

			// One mask may still be on its last run here. Adding that run makes both totals the
			// full element count, and if they differ null is returned.
			if(s == len - 1)
				lastsp = lastsp + Math.Abs(sm[s]);

			if(e == elen - 1)
				lastep = lastep + Math.Abs(em[e]);

			if(lastsp != lastep)
			{
                Logger.Log.Error("Packed mask Union: The two masks have different lengths");
				return null;
			}

			if(nv)
			{
				newRuns.Add(n-ss);
			}
			else
			{
				newRuns.Add(ss-n);
			}

			return new PackedMask(sourcem, newRuns);
		}
        
		/// <summary>
		/// Function to perform an Union operation on pmask1 and pmask2 which have the same
		/// Datamatrix. Should the Datamatrix of the masks be different, error will occur.
		/// </summary>
		/// <param name="pmask1">Option 1</param>
		/// <param name="pmask2">Option 2</param>
		/// <returns>Packed mask of the outcome of the algorithm.</returns>
		public static PackedMask Union(IPackedMask pmask1, IPackedMask pmask2)
		{
			if(pmask1 == null)
			{
                Logger.Log.Error("MaskCalculator.Union: Cannot combine null or empty mask");
				return null;
			}
			if(pmask2 == null)
			{
                Logger.Log.Error("MaskCalculator.Union: Cannot combine null or empty mask");
				return null;
			}
			if(!((Dimensions)pmask1.Dimensions).Equals((Dimensions)pmask2.Dimensions))
			{
                Logger.Log.Error("MaskCalculator.Union: Cannot combine, dimensions differ");
				return null;
			}

            int[] m1 = pmask1.Mask;
            int[] m2 = pmask2.Mask;
			List<int> newRuns = new List<int>();
			bool sv, nv;
			// Here an element is set when either mask has it set.
			sv = false;
			if(m1[0] > 0)
				sv = true;
			if(m2[0] > 0)
				sv = true;
			
			nv = sv;
			int len = m1.Length;
			int elen = m2.Length;
			int s = 0, e = 0, n = 0, ss = 0;
			int sp = 0, ep = 0, lastsp = 0, lastep = 0;

			while(s < len && e < elen)
			{
				sp = m1[s];
				ep = m2[e];

				sv = false;
				if(sp > 0 || ep > 0)
				{
					sv = true;
				}
				
				if(nv != sv)
				{
					if(nv)
					{
						newRuns.Add(n - ss);
					}
					else
					{
						newRuns.Add(ss - n);
					}
					ss = n;
					nv = sv;
				}

				if(sp < 0)
					sp = 0 - sp;
				if(ep < 0)
					ep = 0 - ep;

				sp = sp + lastsp;
				ep = ep + lastep;
				if(sp < ep)
				{
					s++;
					lastsp = sp;
					n = lastsp;
				}
				else
				{
					e++;
					lastep = ep;
					n = lastep;
				}
			}

			if(s == len - 1)
				lastsp = lastsp + Math.Abs(m1[s]);

			if(e == elen - 1)
				lastep = lastep + Math.Abs(m2[e]);

			if(lastsp != lastep)
			{
                Logger.Log.Error("Packed mask Union: The two masks have different lengths");
				return null;
			}

			if(nv)
			{
				newRuns.Add(n-ss);
			}
			else
			{
				newRuns.Add(ss-n);
			}

			return new PackedMask(pmask1, newRuns);
		}

		public static PackedMask Invert(IPackedMask m)
		{
            // Negating each run flips its state and keeps its length, so the element count is
            // unchanged.
            int[] neg = new int[m.Mask.Length];
            for (int i = 0; i < m.Mask.Length; i++)
            {
                neg[i] = -m.Mask[i];
            }
            return new PackedMask((Dimensions)m.Dimensions, neg);
		}

	}
}
