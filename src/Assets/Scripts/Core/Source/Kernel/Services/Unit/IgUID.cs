using System.Collections;
using System.Collections.Generic;

namespace LORROTEC.Core
{
	/// <summary>
	/// Hands out IDs of the form "TYPE_index", keeping one growable BitArray per upper-cased type
	/// in which a set bit marks an index in use.
	/// </summary>
	public class IgUID : IgSingletonClassic<IgUID>
	{
		public static readonly string igunit="IG_UNIT";

        private static readonly int BIT_SIZE = 8;
        private Dictionary<string, BitArray> dict;

		public IgUID(){}

        public string CreateUID(string t)
        {

            // Upper-casing makes "enemy" and "Enemy" share one pool, and a null type uses the
            // empty-string key, giving IDs such as "_0".
            t = (t != null) ? t.ToUpper() : string.Empty;
            // ensure that we have a dict
            if (this.dict == null)
            {
                this.dict = new Dictionary<string, BitArray>();
            }
            // ensure we have a bit array for this type
            BitArray bits = null;
            if (!dict.ContainsKey(t))
            {
                bits = new BitArray(BIT_SIZE);
                this.dict.Add(t, bits);
            }
            bits = this.dict[t];
            // find an empty space in the BitArray
            for (int i = 0; i < bits.Count; i++)
            {
                // The lowest unset bit is always taken first, so after ClearUIDs numbering
                // restarts at 0.
                if (!bits[i])
                {
                    bits[i] = true;
                    return ReturnId(t, i);
                }
            }
            // resize the bits
            int index = bits.Count;
            // All bits are taken, so capacity doubles, e.g. with indices 0 to 7 used the array
            // grows to 16 and "ENEMY_8" is returned.
            bits.Length = bits.Length * 2;
            bits[index] = true;
            // return the id
            return ReturnId(t, index);
        }

        //------------------------------------
        private string ReturnId(string t, int i)
        {
            return t + "_" + i.ToString();
        }

        //------------------------------------
        private int ParseId(string t, string uid)
        {
            // ensure we have an upper case t
            t = (t != null) ? t.ToUpper() : string.Empty;
            // locate the _index
            var index = uid.IndexOf(t + "_");
            // parse the uid
            return IgUtils.ParseInt(uid.Substring(index + t.Length + 1));
        }
        //------------------------------------
        public void ReserveUID(string t, string uid)
        {
            t = (t != null) ? t.ToUpper() : string.Empty;
            // parse the id
            int index = ParseId(t, uid);

            // ensure that we have a dict
            if (this.dict == null)
            {
                this.dict = new Dictionary<string, BitArray>();
            }
            // ensure we have a bit array for this type
            BitArray bits = null;
            if (!dict.ContainsKey(t))
            {
                bits = new BitArray(BIT_SIZE);
                this.dict.Add(t, bits);
            }
            bits = this.dict[t];
            // resize if necessary
            while (bits.Count <= index)
            {
                bits.Length = 2 * bits.Length;
            }
            // set this bit
            bits[index] = true;
        }

        //------------------------------------
        public void ClearUIDs(string t)
        {
            // ensure that we have a dict
            if (this.dict == null)
            {
                return;
            }

           t = (t != null) ? t.ToUpper() : string.Empty;
            // ensure that we don't throw a key not found
            if (!dict.ContainsKey(t))
            {
                return;
            }
            // Only the bits are reset and the grown length is kept; other types are untouched.
            this.dict[t].SetAll(false);
        }
	}
}
