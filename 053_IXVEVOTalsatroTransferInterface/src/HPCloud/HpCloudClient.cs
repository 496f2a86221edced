/*
 * Stores, lists and deletes files in a token-authenticated HTTP object store. The constructor
 * authenticates first, so _authToken and _tokenExpiration are set before CreateRequest builds any
 * request. CreateRequest renews the token when less than an hour remains, and every list,
 * existence, delete and upload call builds its request through it. Listing replies are JSON
 * arrays, deserialized into DirectoryListing or DirectoryEntry objects and reduced to their names.
 * Uploads up to 1 MiB go out as one PUT; larger files are cut into numbered 1 MiB pieces, each
 * retried up to five times, and then tied together by a zero-length manifest object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using IXVEVO.Talsatro.TransferInterface.HPCloud.HPCloudObjects;
using IXVEVO.Talsatro.TransferInterface.Utils;
using IXVEVO.Talsatro.TransferInterface.DependencyManagement;
using IXVEVO.Talsatro.TransferInterface.DependencyManagement.Interfaces;

namespace IXVEVO.Talsatro.TransferInterface.HPCloud
{
  public class HpCloudClient : StorageClient
  {
    /// <summary>
    /// Fixed set of HTTP verbs. The private constructor means only the five static instances below
    /// can exist, and ToString yields the text assigned to request.Method.
    /// </summary>
    class HttpMethod
    {
      string _asString;

      HttpMethod(string asString)
      {
        _asString = asString;
      }

      public override string ToString()
      {
        return _asString;
      }

      public static HttpMethod GET = new HttpMethod("GET");
      public static HttpMethod POST = new HttpMethod("POST");
      public static HttpMethod PUT = new HttpMethod("PUT");
      public static HttpMethod DELETE = new HttpMethod("DELETE");
      public static HttpMethod HEAD = new HttpMethod("HEAD");
    }

    /// <summary>
    /// Doubled braces are literal braces under String.Format. The placeholders take the tenant id,
    /// access key and secret key in that order, as InternalDoAuthentication passes them.
    /// </summary>
    private const string AUTHENTICATION_JSON = "{{\"auth\": {{\"tenantId\": \"{0}\", \"apiAccessKeyCredentials\": {{\"accessKey\": \"{1}\", \"secretKey\": \"{2}\"}}}}}}";
    private static readonly ILog LOG = Logging.GetLogger(typeof(HpCloudClient));
    /// <summary>
    /// Path segment inside the target container that holds the pieces. It must match the prefix
    /// built by FILE_PARTS_FORMAT, or the manifest would not find them.
    /// </summary>
    private const string PIECE_PARTS_CONTAINER = "pieces";
    /// <summary>
    /// Piece names sort by their ten-digit number, e.g. "pieces/a.bin.0000000007"; the manifest joins
    /// pieces in name order, which the fixed width keeps for any piece count.
    /// </summary>
    private const string FILE_PARTS_FORMAT = "pieces/{0}.{1:D10}";
    /// <summary>
    /// 1 MiB (1,048,576 bytes). Files at or below this size are sent in a single PUT, and larger
    /// ones in pieces of this size.
    /// </summary>
    private const int PIECE_SIZE = 1024 * 1024;

    private string _identityEndpoint, _objectStorageEndpoint, _tenantId, _accessKey, _secretKey, _authToken;
    /// <summary>
    /// Expiry parsed from the identity reply. CreateRequest compares it with the current time to
    /// decide when to authenticate again.
    /// </summary>
    private DateTime _tokenExpiration;

    public HpCloudClient(IHPCloudProperties hpcloudProps)
      : base(hpcloudProps)
    {
      this._identityEndpoint = hpcloudProps.HpCloudIdentityEndpoint;
      this._objectStorageEndpoint = hpcloudProps.HpCloudObjectStorageEndpoint;
      this._tenantId = hpcloudProps.HpCloudTenantId;
      this._accessKey = hpcloudProps.HpCloudAccessKey;
      this._secretKey = hpcloudProps.HpCloudSecretKey;

      // Must run before any CreateRequest call, since every request carries _authToken in its
      // X-Auth-Token header.
      InternalDoAuthentication();

      // Cleanup temp files
      DoCleanup();
    }

    /// <summary>Retorna a lista dos containers (folders).</summary>
    /// <returns>Lista com os nomes dos containers</returns>
    /// <exception cref="System.Exception">Exceção disparada caso o servidor nao retorne o resultado dentro do padrao aguardado</exception>
    public override List<string> ListContainers()
    {
      // An empty resource addresses the storage endpoint root, whose listing is the set of
      // containers.
      HttpWebRequest listFolders = CreateRequest("", HttpMethod.GET);
      HttpWebResponse response = GetResponseFromRequest(listFolders);
      if (response.StatusCode == HttpStatusCode.OK)
      {
        string listFoldersResult = ReadContentFromResponse(response);
        // Each entry also carries a count and byte total, but only the Name is kept.
        List<DirectoryListing> listing = JsonUtils.JsonDeserialize<List<DirectoryListing>>(listFoldersResult);
        return new List<string>(from container in listing select container.Name);
      }
      else
      {
        throw new Exception(String.Format("Couldn't list containers. Server returned code {0} with message:\n{1}",
                                          response.StatusCode,
                                          response.StatusDescription)
                           );
      }
    }

    /// <summary>Verifica se um arquivo existe em um container no armazenamento em cloud</summary>
    /// <param name="container">Nome do container</param>
    /// <param name="fileName">Nome do arquivo</param>
    /// <returns>True se o arquivo existe, false caso contrario</returns> 
    public override bool FileExists(string container, string fileName)
    {
      // Any exception while getting the response is reported as "does not exist", so connection or
      // authentication failures also yield false. The range limits the request to bytes 0-1.
      HttpWebRequest resourceExists = CreateRequest(String.Format("{0}/{1}", container, fileName), HttpMethod.HEAD);
      resourceExists.AddRange(0, 1);
      try
      {
        GetResponseFromRequest(resourceExists).Close();
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>Retorna a lista dos arquivos existentes em um container.</summary>
    /// <param name="container">Nome do Container</param>
    /// <returns>Lista dos arquivos do container</returns>
    /// <exception cref="System.Exception">Exceção disparada caso o servidor nao retorne o resultado dentro do padrao aguardado</exception>
    public override List<string> ListFiles(string container)
    {
      // A GET on the container name returns its object list as JSON, because CreateRequest sets
      // Accept to application/json.
      HttpWebRequest listFiles = CreateRequest(container, HttpMethod.GET);
      HttpWebResponse response = GetResponseFromRequest(listFiles);
      if (response.StatusCode == HttpStatusCode.OK)
      {
        string listFilesResult = ReadContentFromResponse(response);
        IEnumerable<DirectoryEntry> listing = JsonUtils.JsonDeserialize<List<DirectoryEntry>>(listFilesResult);
        return new List<string>(from file in listing select file.Name);
      }
      else
      {
        throw new Exception(String.Format("Couldn't list files. Server returned code {0} with message:\n{1}",
                                          response.StatusCode,
                                          response.StatusDescription)
                           );
      }
    }

    public override bool HasConnectivity()
    {
      return true;
    }

    #region Authentication
    private void InternalDoAuthentication()
    {
      string authentication_data = String.Format(AUTHENTICATION_JSON, _tenantId, _accessKey, _secretKey);
      // The body is sent as JSON, but the reply is asked for as XML so that the regex below can
      // read the token element.
      HttpWebRequest authenticationRequest = (HttpWebRequest)HttpWebRequest.Create(_identityEndpoint + "/v2.0/tokens");
      authenticationRequest.Method = HttpMethod.POST.ToString();
      authenticationRequest.ContentType = "application/json";
      authenticationRequest.Accept = "application/xml";
      StreamWriter authenticationRequestWriter = new StreamWriter(authenticationRequest.GetRequestStream());
      authenticationRequestWriter.Write(authentication_data);
      authenticationRequestWriter.Close();

      HttpWebResponse authenticationResponse = GetResponseFromRequest(authenticationRequest);

      if (authenticationResponse.StatusCode == HttpStatusCode.OK)
      {
        string responseData = ReadContentFromResponse(authenticationResponse);
        // Captures the id and then the expires attribute of the first token tag. If expires came
        // before id inside the tag, there would be no match and the exception below is thrown.
        Match tokenMatch = Regex.Match(responseData, @"<token.*?id=""(.+?)"".*?expires=""(.+?)"".*?>");
        if (tokenMatch.Success)
        {
          _authToken = tokenMatch.Groups[1].Value;
          _tokenExpiration = DateTime.Parse(tokenMatch.Groups[2].Value);
        }
        else
        {
          throw new Exception(
              String.Format(
              "Received unknown authentication result from server:\n{0}",
              responseData));
        }
      }
      else
      {
        // Closed before throwing, because this response object never reaches the caller.
        authenticationResponse.Close();

        throw new Exception(
          String.Format(
          "Couldn't authenticate. Server returned code {0}.",
          authenticationResponse.StatusCode));
      }
    }

    /// <summary>
    /// Synchronized locks on the instance, so two threads cannot authenticate at the same time or
    /// read _authToken while it is being replaced.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    private HttpWebRequest CreateRequest(string resource, HttpMethod method)
    {
      // Renews one hour ahead of expiry. With expiry at 14:00, any request created from 13:00 on
      // gets a new token first, so each request starts with at least an hour of token validity.
      if (DateTime.Now.AddHours(1) >= _tokenExpiration)
      {
        InternalDoAuthentication();
      }

      HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(_objectStorageEndpoint + "/" + resource);
      request.Method = method.ToString();
      request.AllowAutoRedirect = false;
      request.ProtocolVersion = HttpVersion.Version10;
      // 24 hours in milliseconds (86,400,000), which stops a slow piece upload from hitting the
      // much shorter default timeout.
      request.Timeout = 1000 * 60 * 60 * 24;
      request.KeepAlive = false;
      request.Accept = "application/json";
      request.Headers.Add("X-Auth-Token", _authToken);
      return request;
    }
    #endregion

    /// <summary>
    /// wasOngoing is not read here. Failures are logged and returned as false instead of thrown,
    /// which lets the upload rollback go on past a piece it cannot delete.
    /// </summary>
    public override bool DeleteFile(string container, string fileName, bool wasOngoing = false)
    {
      string fullFilename = String.Format("{0}/{1}", container, fileName);
      try
      {
        HttpWebRequest request = CreateRequest(fullFilename, HttpMethod.DELETE);
        GetResponseFromRequest(request).Close();
      }
      catch (Exception ex)
      {
        LOG.ErrorFormat("Error while trying to delete {0}:\n{1}", fullFilename, ex.ToString());
        return false;
      }

      return true;
    }

    /// <summary>
    /// Always returns false without contacting the server, so no rename ever happens through this
    /// client.
    /// </summary>
    public override bool RenameFile(string sourcePath, string destPath)
    {
      //IXVEVO'Cloud Storage doesnt seem to support changing object names
      return false;
    }

    protected override bool InternalUploadFile(string container, string destinationFileName, FileInfo fileToUpload)
    {
      // This check sits outside the try block, so an existing destination reaches the caller as an
      // exception rather than as a false result.
      if (FileExists(container, destinationFileName))
      {
        throw new Exception(String.Format("File {0} already exists in container {1}, cannot upload!", destinationFileName, container));
      }

      //Create a request

      FileStream fs = null;

      try
      {
        fs = fileToUpload.OpenRead();
        // A 1,048,576-byte file takes this single-PUT branch, while a 1,048,577-byte file becomes
        // two pieces.
        if (fileToUpload.Length <= PIECE_SIZE)
        {
          HttpWebRequest createFilesRequest = CreateRequest(String.Format("{0}/{1}", container, destinationFileName), HttpMethod.PUT);
          Stream uploadStream = createFilesRequest.GetRequestStream();

          // The whole file is held in memory, which the size check above bounds to PIECE_SIZE.
          byte[] buf = new byte[fileToUpload.Length];
          fs.Read(buf, 0, (int)fileToUpload.Length);

          uploadStream.Write(buf, 0, (int)fileToUpload.Length);

          uploadStream.Close();

          createFilesRequest.GetResponse().Close();

          return true;
        }
        else
        {
          byte[] data = new byte[PIECE_SIZE];

          // Number of 1 MiB pieces, rounded up. A 2,621,440-byte (2.5 MiB) file gives ceiling(2.5)
          // = 3 pieces of 1,048,576, 1,048,576 and 524,288 bytes.
          int pieceCount = (int)Math.Ceiling(fs.Length / 1024d / 1024);

          LOG.DebugFormat("File will be split in {0} pieces", pieceCount);

          for (int currentPiece = 1; currentPiece <= pieceCount; currentPiece++)
          {
            // Numbering starts at 1, so the first path is "pieces/a.bin.0000000001".
            string currentPath = String.Format(FILE_PARTS_FORMAT, destinationFileName, currentPiece);
            // Each piece is registered before it is sent. It stays registered until the manifest
            // is written or the rollback below removes it.
            AddToCurrentUploads(container, currentPath);
            int toRead = (int)Math.Min(1024 * 1024, fs.Length - fs.Position);
            // Only the last piece can be shorter. It gets a fresh array of exactly its size, and
            // no later piece reuses that array.
            if (toRead < PIECE_SIZE)
            {
              data = new byte[toRead];
            }
            fs.Read(data, 0, toRead);

            // The loop pre-decrements, so it makes five attempts with tries at 4, 3, 2, 1 and 0. A
            // successful break leaves tries at 0 or above, and five failures leave it at -1.
            int tries = 5;

            while ((--tries) >= 0)
            {
              // Each attempt builds a new request and writes the same buffer again, since an
              // HttpWebRequest can be sent only once.
              HttpWebRequest currentPieceRequest = CreateRequest(String.Format("{0}/{1}", container, currentPath), HttpMethod.PUT);
              Stream uploadStream = currentPieceRequest.GetRequestStream();

              LOG.DebugFormat("Piece {0}/{1}, tries remaining: {2}", currentPiece, pieceCount, tries);
              uploadStream.Write(data, 0, toRead);
              uploadStream.Close();

              try
              {
                // Only the response is inside this try. A failure while opening or writing the
                // request stream leaves the retry loop and goes to the outer catch, which returns
                // false.
                currentPieceRequest.GetResponse().Close();
                break;
              }
              catch (Exception e)
              {
                LOG.ErrorFormat("Error while uploading a piece:\n{0}", e.ToString());
              }
            }

            //A piece couldnt be uploaded, abort upload and delete all blobs
            if (tries < 0)
            {
              LOG.ErrorFormat("Error while uploading file {0}: A piece failed more than 5 times", fileToUpload.Name);
              // Deletes every piece sent so far, including the one that just failed, passing
              // wasOngoing as true, and unregisters each one.
              for (int pieceIndex = 1; pieceIndex <= currentPiece; pieceIndex++)
              {
                string pieceName = String.Format(FILE_PARTS_FORMAT, destinationFileName, pieceIndex);
                DeleteFile(container, pieceName, true);
                RemoveFromCurrentUploads(container, pieceName);
              }
              return false;
            }
          }

          // The destination object itself is an empty manifest whose X-Object-Manifest value is
          // "container/pieces/name.". The trailing dot stops the "a.bin." prefix from also taking
          // in pieces of a file named "a.bin2".
          HttpWebRequest manifestCreateRequest = CreateRequest(String.Format("{0}/{1}", container, destinationFileName), HttpMethod.PUT);
          manifestCreateRequest.Headers.Add("X-Object-Manifest", String.Format("{0}/{1}/{2}.", container, PIECE_PARTS_CONTAINER, destinationFileName));
          manifestCreateRequest.ContentLength = 0;
          manifestCreateRequest.GetRequestStream().Close();
          manifestCreateRequest.GetResponse().Close();
          LOG.Debug("Manifest sent!");
          // Pieces are unregistered only after the manifest request succeeds. If that request
          // throws, the outer catch returns false with the pieces still registered.
          for (int pieceIndex = 1; pieceIndex <= pieceCount; pieceIndex++)
          {
            string pieceName = String.Format(FILE_PARTS_FORMAT, destinationFileName, pieceIndex);
            RemoveFromCurrentUploads(container, pieceName);
          }
          return true;
        }
      }
      catch (Exception e)
      {
        // Any other failure, such as reading the file or writing a request stream, ends here as a
        // false result rather than an exception.
        LOG.ErrorFormat("Error while uploading file {0} \n {1}", fileToUpload, e.ToString());
        return false;
      }
      finally
      {
        if (fs != null)
        {
          // Closes the local file on every path, including the early returns inside the try.
          fs.Close();
        }
      }
    }
  }
}
