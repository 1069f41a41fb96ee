/*
 * Keeps two static lists of LogData records, one for sent and one for received traffic, with
 * public queries that pass the matching list to a shared private helper. Sent and received figures
 * therefore come from the same code, and the lists are shared across the whole program.
 */
using System.Collections.Generic;
using UnityEngine;

public class NetLog {

    /// <summary>
    /// Each record holds a byte tag, an unsigned byte count and a float time.
    /// </summary>
    public struct LogData {
        public byte tag;
        public uint bytes;
        public float time;

        public LogData(byte tag, uint bytes, float time) {
            this.tag = tag;
            this.bytes = bytes;
            this.time = time;
        }

    }

    public static List<LogData> DataSent = new List<LogData>();
    public static List<LogData> DataReceived = new List<LogData>();

    public static void AddDataSent(byte tag, uint bytes, float time) {
    }

    public static void AddDataReceived(byte tag, uint bytes, float time) {
    }

    public static uint NumRecentBytesSent(float minTime) {
        return NumRecentBytes(DataSent, minTime);
    }
    public static uint NumRecentBytesReceived(float minTime) {
        return NumRecentBytes(DataReceived, minTime);
    }
    private static uint NumRecentBytes(List<LogData> dataList, float minTime) {
        return 0;
    }

    public static uint NumRecentBytesSentByTag(float minTime, out uint[] bytes, out byte[] tags, out int[] numTagPackets) {
        return NumRecentBytesByTag(DataSent, minTime, out bytes, out tags, out numTagPackets);
    }
    public static uint NumRecentBytesReceivedByTag(float minTime, out uint[] bytes, out byte[] tags, out int[] numTagPackets) {
        return NumRecentBytesByTag(DataReceived, minTime, out bytes, out tags, out numTagPackets);
    }
    /// <summary>
    /// The helper sets all three out arrays to null and returns 0, so callers of either ByTag query
    /// must check each array for null before indexing it.
    /// </summary>
    private static uint NumRecentBytesByTag(List<LogData> dataList, float minTime, out uint[] bytes, out byte[] tags, out int[] numTagPackets) {
        bytes = null;
        tags = null;
        numTagPackets = null;
        return 0;
    }

}
