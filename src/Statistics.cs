/*
 * Keeps a static table of named float statistics that can be adjusted, saved, loaded and printed.
 * Each statistic may name a parent, and AddToStat also applies every change up the parent chain.
 * SerializeStatistics writes only permanent entries as a flat sequence of records, and
 * DeserializeStatistics reads the same layout back, replacing entries of the same name. Because
 * Statistic is a struct, reads from the map are copies and changes must be stored back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = System.Object;

public class Statistics
{
	private const int StatisticsVersion = 1;
	
    public struct Statistic
    {
	    public string name;
        public float amount;
        public bool isInteger;
        public bool isPermanent;
        /// <summary>
        /// Null means no parent; otherwise AddToStat passes every change on to the statistic with
        /// this name.
        /// </summary>
        public string       parentStatisticName;

        public Statistic(string name, float amount, bool isInteger, bool isPermanent)
        {
	        this.name        = name;
            this.amount      = amount;
            this.isInteger   = isInteger;
            this.isPermanent = isPermanent;
            this.parentStatisticName = null;
        }

        public Statistic(string name, float amount, bool isInteger, bool isPermanent, string parentStatisticName)
        {
            this.name        = name;
            this.amount      = amount;
            this.isInteger   = isInteger;
            this.isPermanent = isPermanent;
            this.parentStatisticName = parentStatisticName;
        }
    }

    private static Dictionary<string, Statistic> statisticsMap = new Dictionary<string, Statistic>(32);

    public static void SetupStatistic(string name, float amount, bool isInteger, bool isPermanent, string parentStatisticName = null) 
    {
	    SetupStatistic(new Statistic(name, amount, isInteger, isPermanent, parentStatisticName));
    }
    
    /// <summary>
    /// Replaces any entry with the same name entirely, including its amount.
    /// </summary>
    public static void SetupStatistic(Statistic statistic) 
    {
        Statistic exists;
        if (statisticsMap.TryGetValue(statistic.name, out exists))
        {
            exists.amount      = statistic.amount;
            exists.isInteger   = statistic.isInteger;
            exists.isPermanent = statistic.isPermanent;
            exists.parentStatisticName = statistic.parentStatisticName;
        }

        statisticsMap[statistic.name] = statistic;
    }
    
    public static bool HasStatistic(string statisticName)
    {
        return statisticsMap.ContainsKey(statisticName);
    }

    /// <summary>
    /// Logs an error and stops when the name is missing. For example, adding 5 to a statistic whose
    /// parent has amount 10 raises the parent to 15.
    /// </summary>
    public static void AddToStat(string statisticName, float amount)
    {
        Statistic stat;
        if (!statisticsMap.TryGetValue(statisticName, out stat))
        {
            Debug.LogError("Attempted to add to stat that doesn't exist:" + statisticName);
            return;
        }
        stat.amount += amount;
        statisticsMap[statisticName] = stat;

        // If a parent further up is missing, the error is logged at that level, and changes
        // already made below it are kept.
        if (stat.parentStatisticName != null)
        {
            AddToStat(stat.parentStatisticName, amount);
        }
    }

    public static void SubtractFromStat(string statisticName, float amount)
    {
        AddToStat(statisticName, amount * -1.0f);
    }

    /// <summary>
    /// Each permanent statistic is written as: int32 version, int32 name length, UTF-8 name,
    /// float32 amount, one bool byte for isInteger, one bool byte for has-parent, then, if set, an
    /// int32 length and the UTF-8 parent name. A name "gold" with no parent takes 4+4+4+4+1+1 = 18
    /// bytes. BitConverter uses the machine's byte order.
    /// </summary>
    public static byte[] SerializeStatistics()
    {
        List<byte> bytes = new List<byte>();

        var keyValues = statisticsMap.GetEnumerator();

        while (keyValues.MoveNext())
        {
            Statistic statistic = keyValues.Current.Value;

            // Non-permanent statistics are left out of the output.
            if (statistic.isPermanent)
            {
                bytes.AddRange(BitConverter.GetBytes(1)); // First 4 bytes are StatisticsVersion
                bytes.AddRange(BitConverter.GetBytes(statistic.name.Length));
                bytes.AddRange(Encoding.UTF8.GetBytes(statistic.name));
                bytes.AddRange(BitConverter.GetBytes(statistic.amount));
                bytes.AddRange(BitConverter.GetBytes(statistic.isInteger));

                bytes.AddRange(BitConverter.GetBytes(statistic.parentStatisticName != null));
                if (statistic.parentStatisticName != null)
                {
                    bytes.AddRange(BitConverter.GetBytes(statistic.parentStatisticName.Length));
                    bytes.AddRange(Encoding.UTF8.GetBytes(statistic.parentStatisticName));
                }
            }
        }

        keyValues.Dispose();
        
        return bytes.ToArray();
    }

    /// <summary>
    /// Reads records until the array ends. Before each field it checks that enough bytes remain; on
    /// a short array it logs and returns, keeping records already loaded.
    /// </summary>
    public static void DeserializeStatistics(byte[] statisticsBytes)
    {
        int length = statisticsBytes.Length;
        int count = 0;

        while (count < length)
        {
	        Statistic stat = new Statistic();
	        if (length < count + 4)	// version
	        {
		        UnityEngine.Debug.LogError("DeserializeStatistics error (0). Array length too small");
		        return;
	        }
	        // The version field is read and skipped.
	        BitConverter.ToInt32(statisticsBytes, count);
	        count += 4;
	        if (length < count + 4)  // name length
	        {
		        UnityEngine.Debug.LogError("DeserializeStatistics error (1). Array length too small");
		        return;
	        }
	        int nameLength = BitConverter.ToInt32(statisticsBytes, count);
	        count += 4;
	        if (length < count + nameLength) // name
	        {
		        UnityEngine.Debug.LogError("DeserializeStatistics error (2). Array length too small");
		        return;
	        }
	        // The length field is used as a byte count when decoding.
	        stat.name = Encoding.UTF8.GetString(statisticsBytes, count, nameLength);
	        count += nameLength;
	        if (length < count + 4) // amount
	        {
		        UnityEngine.Debug.LogError("DeserializeStatistics error (3). Array length too small");
		        return;
	        }
	        stat.amount = BitConverter.ToSingle(statisticsBytes, count);
	        count += 4;
	        if (length < count + 1) // isInteger
	        {
		        UnityEngine.Debug.LogError("DeserializeStatistics error (4). Array length too small");
		        return;
	        }
	        stat.isInteger = BitConverter.ToBoolean(statisticsBytes, count);
	        count += 1;
	        // Every loaded record is marked permanent, as only permanent ones are written.
	        stat.isPermanent = true;
	        
	        if (length < count + 1) // has parent
	        {
		        UnityEngine.Debug.LogError("DeserializeStatistics error (5). Array length too small");
		        return;
	        }
	        var hasParent = BitConverter.ToBoolean(statisticsBytes, count);
	        count += 1;

	        if (hasParent)
	        {
		        if (length < count + 4)  // name length
		        {
			        UnityEngine.Debug.LogError("DeserializeStatistics error (6). Array length too small");
			        return;
		        }
		        int parentStatNameLength = BitConverter.ToInt32(statisticsBytes, count);
		        count += 4;
		        if (length < count + parentStatNameLength) // name
		        {
			        UnityEngine.Debug.LogError("DeserializeStatistics error (7). Array length too small");
			        return;
		        }
		        stat.parentStatisticName = Encoding.UTF8.GetString(statisticsBytes, count, parentStatNameLength);
		        count += parentStatNameLength;
	        }
	        
	        // An existing entry with the same name is replaced, amount included.
	        SetupStatistic(stat);
        }
    }

    public static string PrintAllStatistics()
    {
        StringBuilder sb = new StringBuilder(128);
        
        var keyValues = statisticsMap.GetEnumerator();

        while (keyValues.MoveNext())
        {
            Statistic statistic = keyValues.Current.Value;

            
            sb.Append(statistic.name);
            sb.Append( " = " );
            // Integer statistics are truncated, so 3.7 prints as 3; others use two decimals, so
            // 2.5 prints as 2.50.
            sb.Append( statistic.isInteger ? ((int)statistic.amount).ToString() : statistic.amount.ToString("0.00") );
        }
        
        keyValues.Dispose();
        
        return sb.ToString();
    }
}
