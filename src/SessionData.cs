/*
 * Collects live ride samples, keeps running averages and maxima for power, heart rate and speed,
 * and streams each sample into a FIT activity file as it arrives. The constructor opens the file
 * and writes its header messages. AddData appends a record and updates the stats, and
 * AddFinishedInterval snapshots and resets the per-interval power figures. SendStatsV2, run as a
 * Unity coroutine, closes the FIT file with lap, session and activity messages, then posts the
 * summary fields and the file as a multipart form. After that close, AddData still updates the
 * stats but writes nothing more to the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Dynastream.Fit;
using DateTime = System.DateTime;
using File = System.IO.File;

[System.Serializable]
public class SessionData
{
    [Header("Data")]
    public DateTime startTime;

    // FIT encoding
    private FileStream fitFileStream;
    /// <summary>
    /// Owned by this instance from InitializeFitFile until FinalizeFitFile closes it and the stream
    /// and sets both to null.
    /// </summary>
    private Encode fitEncoder;
    /// <summary>
    /// Gate checked by both FIT writers. It only becomes true after all header messages were
    /// written, so a failed setup turns every later FIT write into a no-op.
    /// </summary>
    private bool fitOpen = false;
    /// <summary>
    /// UTC copy of startTime. Each record's absolute time is this value plus the log's Timestamp
    /// seconds.
    /// </summary>
    private DateTime sessionStartUtc;
    private Dynastream.Fit.DateTime fitStartTime;
    /// <summary>
    /// Meters integrated from speed over the time between records. It is used as the record
    /// distance and as the fallback total distance when finalizing.
    /// </summary>
    private float accumulatedDistanceMeters = 0f;
    /// <summary>
    /// Set before the stream is opened, so it can name a file that was never created; SendStatsV2
    /// therefore also checks that the file exists.
    /// </summary>
    private string fitFilePath; // keep saved file path for upload

    [Header("Power Stats")]
    private float totalPower = 0f;
    private int countPowerLogs = 0;
    /// <summary>
    /// Running averages are recomputed on every sample, so the accessors and SendStatsV2 always see
    /// current values. All of them stay 0 until the first value arrives.
    /// </summary>
    private float averagePower = 0f;
    /// <summary>
    /// Maxima start at 0, so a session with no values, or only negative ones, reports 0.
    /// </summary>
    private float maxPower = 0f;

    [Header("Interval Power Stats")]
    private float totalIntervalPower = 0f;
    private int countIntervalPowerLogs = 0;
    private float averageIntervalPower = 0f;
    private float maxIntervalPower = 0f;
    /// <summary>
    /// Starts at 0 and is replaced by the first sample of each interval, because
    /// UpdateIntervalPowerStats treats a count of 1 as the first value.
    /// </summary>
    private float minIntervalPower = 0f;

    [Header("Heart Rate Stats")]
    private float totalBPM = 0f;
    private int countBPMLogs = 0;
    private float averageBPM = 0f;
    private float maxBPM = 0f;

    [Header("Speed Stats")]
    private float totalSpeed = 0f;
    private int countSpeedLogs = 0;
    private float averageSpeed = 0f;
    private float maxSpeed = 0f;

    [Header("Logs")]
    public List<SessionDataLog> SessionDataLogs;
    /// <summary>
    /// Filled only by AddFinishedInterval, with one entry per finished interval, in the order they
    /// finished.
    /// </summary>
    private List<IntervalComputedData> IntervalsComputedData;

    /// <summary>
    /// Set by ComputeStats and null until that call.
    /// </summary>
    public IntervalStats Stats;

    // Variable privée pour suivre le dernier timestamp
    private float lastRecordTimestamp = -1f;

    // Public accessors for cached stats
    public float AverageSpeed => averageSpeed;
    public float AverageBPM => averageBPM;
    public float AveragePower => averagePower;
    public float MaxSpeed => maxSpeed;
    public float MaxBPM => maxBPM;
    public float MaxPower => maxPower;

    /// <summary>
    /// Opening the FIT file here means each new instance creates a file on disk at once. If that
    /// fails, the instance still collects stats, just without FIT output.
    /// </summary>
    public SessionData(DateTime startTime)
    {
        this.startTime = startTime;
        SessionDataLogs = new List<SessionDataLog>();
        IntervalsComputedData = new List<IntervalComputedData>();
        InitializeFitFile();
    }

    /// <summary>
    /// Each log is stored in memory and written to the FIT file before any stats change. Only the
    /// fields that are non-null update their stats, so a log carrying only cadence changes no
    /// average.
    /// </summary>
    public void AddData(SessionDataLog log)
    {
        SessionDataLogs.Add(log);
        WriteFitRecord(log);

        // Power feeds both the whole-session figures and the figures for the interval in progress.
        if (log.Power != null)
        {
            // Update session power stats
            UpdatePowerStats(log.Power.Value);

            // Update interval power stats
            UpdateIntervalPowerStats(log.Power.Value);
        }
        if (log.BPM != null)
        {
            // Update BPM stats
            UpdateBPMStats(log.BPM.Value);
        }
        if (log.SpeedKMH != null)
        {
            // Update Speed stats
            UpdateSpeedStats(log.SpeedKMH.Value);
        }
    }

    /// <summary>
    /// Snapshots the average, max and min power gathered since the previous call into a new entry,
    /// then clears those figures for the next interval. Call it once per interval after that
    /// interval's samples were added; with no samples in between, the entry receives zeros.
    /// </summary>
    public IntervalComputedData AddFinishedInterval(float duration, int targetPower, UserZones userZones)
    {
        IntervalsComputedData.Add(new IntervalComputedData(targetPower, duration, averageIntervalPower, maxIntervalPower, minIntervalPower, userZones));

        // Reset interval power stats
        totalIntervalPower = 0f;
        countIntervalPowerLogs = 0;
        averageIntervalPower = 0f;
        maxIntervalPower = 0f;
        minIntervalPower = 0f;

        return IntervalsComputedData.Last();
    }

    /// <summary>
    /// Update the power statistics with a new power value
    /// </summary>
    /// <param name="power">Power value (in Watts)</param>
    private void UpdatePowerStats(float power)
    {
        totalPower += power;
        countPowerLogs++;

        // Example: samples of 200 W then 250 W give a total of 450, a count of 2 and an average of
        // 225.
        averagePower = totalPower / countPowerLogs;

        if (power > maxPower)
        {
            maxPower = power;
        }
        Debug.Log($"SDa - UpdatePowerStats : totalPower = {totalPower}, countPowerLogs = {countPowerLogs}, averagePower = {averagePower}, maxPower = {maxPower}");
    }

    /// <summary>
    /// Update the interval power statistics with a new power value
    /// </summary>
    /// <param name="power">Power value (in Watts)</param>
    private void UpdateIntervalPowerStats(float power)
    {
        totalIntervalPower += power;
        countIntervalPowerLogs++;

        averageIntervalPower = totalIntervalPower / countIntervalPowerLogs;

        if (power > maxIntervalPower)
        {
            maxIntervalPower = power;
        }
        // The count check lets the first sample set the minimum even though it starts at 0;
        // samples of 180, 150 and 210 leave a minimum of 150.
        if (countIntervalPowerLogs == 1 || power < minIntervalPower)
        {
            minIntervalPower = power;
        }
        Debug.Log($"SDa - UpdateIntervalPowerStats : totalIntervalPower = {totalIntervalPower}, countIntervalPowerLogs = {countIntervalPowerLogs}, averageIntervalPower = {averageIntervalPower}, maxIntervalPower = {maxIntervalPower}");
    }

    /// <summary>
    /// Update the BPM statistics with a new BPM value
    /// </summary>
    /// <param name="bpm">BPM value</param>
    private void UpdateBPMStats(float bpm)
    {
        totalBPM += bpm;
        countBPMLogs++;

        averageBPM = totalBPM / countBPMLogs;

        if (bpm > maxBPM)
        {
            maxBPM = bpm;
        }
        Debug.Log($"SDa - UpdateBPMStats : totalBPM = {totalBPM}, countBPMLogs = {countBPMLogs}, averageBPM = {averageBPM}, maxBPM = {maxBPM}");
    }

    /// <summary>
    /// Update the Speed statistics with a new Speed value
    /// </summary>
    /// <param name="speed">Speed value (in Kmh)</param>
    private void UpdateSpeedStats(float speed)
    {
        totalSpeed += speed;
        countSpeedLogs++;

        averageSpeed = totalSpeed / countSpeedLogs;

        if (speed > maxSpeed)
        {
            maxSpeed = speed;
        }
        Debug.Log($"SDa - UpdateSpeedStats : totalSpeed = {totalSpeed}, countSpeedLogs = {countSpeedLogs}, averageSpeed = {averageSpeed}, maxSpeed = {maxSpeed}");
    }

    /// <summary>
    /// Writes the header messages in order (file id, device info, sport) before anything else. Any
    /// exception leaves fitOpen false, and the session continues without a file.
    /// </summary>
    private void InitializeFitFile()
    {
        try
        {
            // Prepare session start time (DateTime) for FIT encoding
            sessionStartUtc = startTime.Kind == DateTimeKind.Utc ? startTime : startTime.ToUniversalTime();
            fitStartTime = new Dynastream.Fit.DateTime(sessionStartUtc);

            // ensure directory exists in persistent data path
            string dir = Path.Combine(Application.persistentDataPath, "fit");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // The name has only second precision. A session starting at 14:05:09 UTC ends in
            // _140509.fit, and a second session starting in the same second gets the same name,
            // which FileMode.Create truncates.
            string filename = $"Activity_{sessionStartUtc:yyyyMMdd_HHmmss}.fit";
            string fullPath = Path.Combine(dir, filename);
            fitFilePath = fullPath;

            // FileShare.Read lets other code read the file while this stream still has it open for
            // writing.
            fitFileStream = new FileStream(fullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            fitEncoder = new Encode(ProtocolVersion.V20);
            fitEncoder.Open(fitFileStream);

            // FileId
            var fileIdMsg = new FileIdMesg();
            // The file id message goes first, as the FIT format expects it at the start of the
            // file.
            fileIdMsg.SetType(Dynastream.Fit.File.Activity);
            fileIdMsg.SetManufacturer((ushort)Manufacturer.Development);
            fileIdMsg.SetProduct(0);
            fileIdMsg.SetTimeCreated(fitStartTime);
            fitEncoder.Write(fileIdMsg);

            // Device info (minimal)
            var devMsg = new DeviceInfoMesg();
            devMsg.SetTimestamp(fitStartTime);
            devMsg.SetManufacturer((ushort)Manufacturer.Development);
            fitEncoder.Write(devMsg);

            // Sport
            var sportMsg = new SportMesg();
            sportMsg.SetSport(Dynastream.Fit.Sport.Cycling);
            sportMsg.SetSubSport(Dynastream.Fit.SubSport.Generic);
            fitEncoder.Write(sportMsg);

            // Resetting these makes the first record with speed start the distance at 0.
            accumulatedDistanceMeters = 0f;
            lastRecordTimestamp = -1f;

            fitOpen = true;
            Debug.Log("FIT encoder initialized");
        }
        catch (System.Exception e)
        {
            // If anything fails, don't block the app. Just log and mark as not open.
            fitOpen = false;
            Debug.LogWarning("Unable to initialize FIT encoder: " + e.Message);
        }
    }

    /// <summary>
    /// Writes one record per log, carrying only the fields that are present. A failure is logged
    /// and skipped, so one bad record never stops data collection or the stats update in AddData.
    /// </summary>
    private void WriteFitRecord(SessionDataLog log)
    {
        if (!fitOpen || fitEncoder == null)
        {
            return;
        }

        try
        {
            // compute absolute timestamp for this log: startTime + Timestamp seconds
            var recordMsg = new RecordMesg();
            // Timestamp is seconds since the session start; a value of 90.5 places the record 90.5
            // s after the UTC start.
            DateTime absoluteTimeUtc = sessionStartUtc.AddSeconds(log.Timestamp);
            recordMsg.SetTimestamp(new Dynastream.Fit.DateTime(absoluteTimeUtc));

            if (log.Power != null)
            {
                // Rounded, then clamped to the unsigned 16-bit range: 247.6 W is written as 248,
                // and a negative value becomes 0.
                ushort p = (ushort)Mathf.Clamp(Mathf.RoundToInt(log.Power.Value), 0, 65535);
                recordMsg.SetPower(p);
            }

            if (log.Cadence != null)
            {
                // Cadence and heart rate are rounded and clamped to 0..254 so they fit in one
                // byte.
                byte cad = (byte)Mathf.Clamp(Mathf.RoundToInt(log.Cadence.Value), 0, 254);
                recordMsg.SetCadence(cad);
            }

            if (log.BPM != null)
            {
                byte hr = (byte)Mathf.Clamp(Mathf.RoundToInt(log.BPM.Value), 0, 254);
                recordMsg.SetHeartRate(hr);
            }

            // Speed and distance: convert km/h -> m/s and accumulate distance
            float? speedMs = null;
            if (log.SpeedKMH != null)
            {
                // For example, 36 km/h becomes 10 m/s.
                speedMs = log.SpeedKMH.Value / 3.6f; // m/s
            }

            if (speedMs.HasValue)
            {
                recordMsg.SetSpeed(speedMs.Value);
                // accumulate distance using timestamp delta
                if (lastRecordTimestamp >= 0f)
                {
                    // A timestamp that goes backwards gives dt 0 rather than subtracting distance.
                    float dt = Mathf.Max(0f, log.Timestamp - lastRecordTimestamp);
                    accumulatedDistanceMeters += speedMs.Value * dt;
                }
                recordMsg.SetDistance(accumulatedDistanceMeters);
            }

            fitEncoder.Write(recordMsg);
            // Updated only after a successful write, so a failed record does not move the distance
            // baseline.
            lastRecordTimestamp = log.Timestamp;
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Failed to write FIT record: " + e.Message);
        }
    }

    /// <summary>
    /// Writes one lap, one session and one activity message covering the whole duration, then
    /// always closes the encoder and stream. Afterwards fitOpen is false, so a second call returns
    /// at once and no more records are written.
    /// </summary>
    private void FinalizeFitFile(int totalSessionDurationSeconds, float distanceKm)
    {
        if (!fitOpen || fitEncoder == null)
        {
            return;
        }

        try
        {
            // Prefer distanceKm parameter if present; fallback to accumulated distance from records
            float totalDistanceMeters = distanceKm > 0 ? distanceKm * 1000f : accumulatedDistanceMeters;
            // The end time is the start plus the given duration, so 3600 ends one hour after the
            // UTC start.
            var sessionEnd = new Dynastream.Fit.DateTime(sessionStartUtc.AddSeconds(totalSessionDurationSeconds));

            // Lap
            var lapMsg = new LapMesg();
            lapMsg.SetStartTime(fitStartTime);
            lapMsg.SetTimestamp(sessionEnd);
            lapMsg.SetTotalElapsedTime(totalSessionDurationSeconds);
            lapMsg.SetTotalTimerTime(totalSessionDurationSeconds);
            lapMsg.SetTotalDistance(totalDistanceMeters);
            lapMsg.SetSport(Dynastream.Fit.Sport.Cycling);
            fitEncoder.Write(lapMsg);

            // Session
            var sessionMsg = new SessionMesg();
            sessionMsg.SetStartTime(fitStartTime);
            sessionMsg.SetTimestamp(sessionEnd);
            sessionMsg.SetTotalElapsedTime(totalSessionDurationSeconds);
            sessionMsg.SetTotalTimerTime(totalSessionDurationSeconds);
            sessionMsg.SetTotalDistance(totalDistanceMeters);
            sessionMsg.SetSport(Dynastream.Fit.Sport.Cycling);
            sessionMsg.SetSubSport(Dynastream.Fit.SubSport.Generic);
            sessionMsg.SetFirstLapIndex(0);
            // A single lap spans the whole ride, so the session points at lap index 0 with a count
            // of 1.
            sessionMsg.SetNumLaps(1);
            // Add summary stats if available
            if (countPowerLogs > 0)
            {
                sessionMsg.SetAvgPower((ushort)Mathf.Clamp(Mathf.RoundToInt(averagePower), 0, 65535));
                sessionMsg.SetMaxPower((ushort)Mathf.Clamp(Mathf.RoundToInt(maxPower), 0, 65535));
            }
            if (countBPMLogs > 0)
            {
                sessionMsg.SetAvgHeartRate((byte)Mathf.Clamp(Mathf.RoundToInt(averageBPM), 0, 254));
                sessionMsg.SetMaxHeartRate((byte)Mathf.Clamp(Mathf.RoundToInt(maxBPM), 0, 254));
            }
            if (countSpeedLogs > 0)
            {
                // store in m/s (Encode will convert to FIT units)
                float avgMs = averageSpeed / 3.6f; // the speed stats are in km/h
                // An average of 27 km/h is stored as 7.5 m/s.
                float maxMs = maxSpeed / 3.6f;
                sessionMsg.SetAvgSpeed(avgMs);
                sessionMsg.SetMaxSpeed(maxMs);
            }
            fitEncoder.Write(sessionMsg);

            // Activity record
            var activityMsg = new ActivityMesg();
            activityMsg.SetTimestamp(sessionEnd);
            activityMsg.SetTotalTimerTime(totalSessionDurationSeconds);
            fitEncoder.Write(activityMsg);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("Failed to finalize FIT file: " + e.Message);
        }
        finally
        {
            // Each close is wrapped on its own, so a failing encoder close still lets the stream
            // close. Closing the encoder is what completes the file before it is read for upload.
            try { fitEncoder.Close(); } catch { }
            try { fitFileStream?.Close(); } catch { }
            fitEncoder = null;
            fitFileStream = null;
            fitOpen = false;
            Debug.Log("FIT encoder closed");
        }
    }


    /// <summary>
    /// Replaces Stats on each call with one built from all intervals finished so far and
    /// currentFTP.
    /// </summary>
    public void ComputeStats(int totalSessionDuration, float distance, float currentFTP)
    {
        Debug.Log($"SDa - Envoi à SessionStats. Nbr d'intervals : {IntervalsComputedData.Count}");
        Stats = new IntervalStats(IntervalsComputedData, currentFTP);
    }

    /// <summary>
    /// Must run as a coroutine. It finalizes the FIT file first so the uploaded bytes are complete,
    /// which also ends FIT recording for this session. The summary numbers sent come from the
    /// running stats, not from the file.
    /// </summary>
    public IEnumerator SendStatsV2(string authToken, string sessionId, string sessionName, int totalSessionDuration, float distancekm, float denivPositif = 0f, float ascentTime = 0f, float executionScore = 0f, float maxEstimatedFTP = 0f, float avgEstimatedFTP = 0f)
    {
        // New endpoint expecting multipart/form-data with fields + FIT file
        string url = "https://endlesscycle.example/session/done/fit";

        // Finalize FIT file before sending (so it's complete)
        Debug.Log("SDa - SendStatsV2: Finalisation du fichier FIT");
        try
        {
            FinalizeFitFile(totalSessionDuration, distancekm);
        }
        catch (System.Exception e)
        {
            Debug.LogWarning("FIT finalize failed (continuing): " + e.Message);
        }

        // ensure fit file exists
        if (string.IsNullOrEmpty(fitFilePath) || !File.Exists(fitFilePath))
        {
            Debug.LogError("FIT file not found for upload.");
            yield break;
        }

        Debug.Log("SDa - SendStatsV2: Création du formulaire");
        WWWForm form = new WWWForm();
        // text fields
        form.AddField("sessionId", sessionId);
        form.AddField("sessionName", sessionName);
        form.AddField("sessionType", Navigation.Instance.sessionType.ToString());
        // A default startTime falls back to the current UTC time; both branches use the round-trip
        // "o" format.
        form.AddField("start_time", (startTime == default(System.DateTime)) ? System.DateTime.UtcNow.ToString("o") : startTime.ToString("o"));
        form.AddField("duration", totalSessionDuration.ToString());
        // Invariant culture keeps a dot as the decimal separator on any device locale; 12.34567 km
        // is sent as 12.346.
        form.AddField("distance", Math.Round(distancekm, 3).ToString(CultureInfo.InvariantCulture)); // km
        form.AddField("denivPositif", Math.Round(denivPositif, 0).ToString(CultureInfo.InvariantCulture)); // m
        form.AddField("avgPower", Math.Round(averagePower, 0).ToString(CultureInfo.InvariantCulture));
        form.AddField("maxPower", Math.Round(maxPower, 0).ToString(CultureInfo.InvariantCulture));
        form.AddField("avgBPM", Math.Round(averageBPM, 0).ToString(CultureInfo.InvariantCulture));
        form.AddField("maxBPM", Math.Round(maxBPM, 0).ToString(CultureInfo.InvariantCulture));
        form.AddField("avgSpeed", Math.Round(averageSpeed, 1).ToString(CultureInfo.InvariantCulture)); // most likely km/h
        form.AddField("maxSpeed", Math.Round(maxSpeed, 1).ToString(CultureInfo.InvariantCulture));
        form.AddField("executionScore", Math.Round(executionScore, 0).ToString(CultureInfo.InvariantCulture)); // %
        form.AddField("maxEstimatedFTP", Math.Round(maxEstimatedFTP, 0).ToString(CultureInfo.InvariantCulture)); // W
        form.AddField("avgEstimatedFTP", Math.Round(avgEstimatedFTP, 0).ToString(CultureInfo.InvariantCulture)); // W
        form.AddField("ascentTime", Math.Round(ascentTime, 3).ToString(CultureInfo.InvariantCulture)); // minutes

        Debug.Log("SDa - SendStatsV2: Ajout du fichier FIT");
        // The whole file is read into memory only after finalizing, so the bytes match what was
        // closed.
        byte[] fileBytes = File.ReadAllBytes(fitFilePath);
        form.AddBinaryData("fitFile", fileBytes, Path.GetFileName(fitFilePath), "application/octet-stream");

        Debug.Log("SDa - SendStatsV2: Envoi de la requête");
        // The using block disposes the request after the response is read. A failed result,
        // including an HTTP error, is only logged.
        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            request.SetRequestHeader("Authorization", "Bearer " + authToken);
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
                Debug.Log("Session envoyée avec succès: " + request.downloadHandler.text);
            else
                Debug.LogError("Erreur lors de l'envoi de la session: " + request.error + " - " + request.downloadHandler.text);
        }
        Debug.Log("SDa - SendStatsV2: Fin du test FIT");
    }
}
