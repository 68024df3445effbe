/*
 * Collects one image per distinct chart stem of a level. It reuses a local copy under the data
 * directory when that copy passes the PNG header check, and otherwise downloads the image and
 * saves it. Results go into spritesDictionary, keyed by stemId, which AnalysisLevelController
 * reads when it shows a chart; the two progress counters drive that controller's progress bar.
 * Errors are reported through the two callbacks and stop the pass early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

using GameCommon;
using GameCommon.Aptitude;

using GameMetricsApi;

using JetBrains.Annotations;

using UnityEngine;

public class AptitudeImageDownloader : MonoBehaviour
{

    public const string IMAGES_SUB_DIRECTORY = "aptitude_images";
    /// <summary>
    /// Produces paths of the form dir/levelId_stemId.png, so images are cached per level and per
    /// stem.
    /// </summary>
    private readonly string IMAGE_FILE_PATH_FORMAT = Path.Combine("{0}", "{1}_{2}.png");

    private const string WRITE_ERROR_MESSAGE = "Error writing image at: {0}, with error: {1}";

    public Dictionary<int, byte[]> spritesDictionary;

    public float currentImageBeingDownloaded { get; private set; }
    public float totalImagesToDownload { get; private set; }

    public IEnumerator DownloadImagesForPrecursoryItems(Dictionary<int, NumericalReasoningChart> precursoryItems, string levelId, IAPI api, 
        Action onResponseError, Action onConnectivityError)
    {
        // Rebuilt on every call, so a retry starts empty and relies on files saved by earlier
        // passes.
        spritesDictionary = new Dictionary<int, byte[]>();
        AptitudeImageResponse response = null;

        InitialiseProgress(precursoryItems);

        foreach (KeyValuePair<int, NumericalReasoningChart> idItemPair in precursoryItems)
        {
            // Items that share a stem need only one image.
            if (spritesDictionary.ContainsKey(idItemPair.Value.stemId))
            {
                continue;
            }
            
            string baseFolderPath = DeviceUtils.GetDataDirectory(IMAGES_SUB_DIRECTORY);
            string filePath = String.Format(IMAGE_FILE_PATH_FORMAT, baseFolderPath, levelId, idItemPair.Value.stemId);
            
            byte[] file = GetFileIfAlreadyExists(filePath);

            //We check it's a PNG as we come out of storage because we don't want to use a corrupted image name as a reference
            bool fileIsValidPNG = AreBytesValidPNG(file);
            
            byte[] responseBytes;
            if (file == null || !fileIsValidPNG)
            {
                yield return StartCoroutine(MetricsApiUtils.DownloadAptitudeImageFromURL(api, idItemPair.Value,
                    imageResponse => response = imageResponse));

                // A connectivity error stops the pass without calling the response-error callback,
                // which lets the caller retry.
                if (response.type == BaseAptitudeResponse.Type.ConnectivityError)
                {
                    onConnectivityError();
                    break;
                }

                // The bytes are written before the PNG check, so a non-PNG body is still saved.
                // The header check on read then makes a later pass download it again.
                if (response.type == BaseAptitudeResponse.Type.CriticalServerError ||
                    response.bytes == null
                    || !SaveToFileSystem(response.bytes, filePath) || !AreBytesValidPNG(response.bytes))
                {
                    onResponseError();
                    break;
                }

                responseBytes = response.bytes;
            }
            else
            {
                responseBytes = file;
            }

            // Counts only the stems actually stored, to match the distinct total set by
            // InitialiseProgress.
            currentImageBeingDownloaded++;
            spritesDictionary[idItemPair.Value.stemId] = responseBytes;
        }
    }

    /// <summary>
    /// The total is the number of distinct stemIds; for example, 12 items spread over 3 charts
    /// gives 3.
    /// </summary>
    void InitialiseProgress(Dictionary<int, NumericalReasoningChart> precursoryItems)
    {
        HashSet<int> distinctSet = new HashSet<int>();
        
        totalImagesToDownload = 0f;
        currentImageBeingDownloaded = 0f;

        foreach (KeyValuePair<int, NumericalReasoningChart> idItemPair in precursoryItems)
        {
            distinctSet.Add(idItemPair.Value.stemId);
        }

        totalImagesToDownload = distinctSet.Count;
    }

    static readonly byte[] pngIdentifier = new byte[] {137, 80, 78, 71, 13, 10, 26, 10};

    /// <summary>
    /// Checks only that the data starts with the pngIdentifier bytes. Null input, or input shorter
    /// than the identifier, fails.
    /// </summary>
    static bool AreBytesValidPNG(byte[] bytes = null)
    {
        if (bytes == null || bytes.Length < pngIdentifier.Length)
        {
            return false;
        }

        for (int i = 0; i < pngIdentifier.Length; i++)
        {
            if (bytes[i] != pngIdentifier[i])
            {
                return false;
            }
        }

        return true;
    }

    [CanBeNull]
    byte[] GetFileIfAlreadyExists(string filePath)
    {
        if (File.Exists(filePath))
        {
            return File.ReadAllBytes(filePath);
        }

        return null;
    }

    /// <summary>
    /// Returns false instead of throwing for the three write failures it catches, so the download
    /// loop can treat a failed save as a response error.
    /// </summary>
    bool SaveToFileSystem(byte[] imageBytes, string filePath)
    {
        try
        {
            File.WriteAllBytes(filePath, imageBytes);
            
            return true;
        }
        catch (UnauthorizedAccessException e)
        {
            Debug.LogErrorFormat(WRITE_ERROR_MESSAGE, filePath, e.Message);
        }
        catch (IOException e)
        {
            Debug.LogErrorFormat(WRITE_ERROR_MESSAGE, filePath, e.Message);
        }
        catch (IsolatedStorageException e)
        {
            Debug.LogErrorFormat(WRITE_ERROR_MESSAGE, filePath, e.Message);
        }

        return false;
    }
}
