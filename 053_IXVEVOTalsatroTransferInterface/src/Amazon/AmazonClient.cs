using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;


namespace IXVEVO.Talsatro.TransferInterface.Amazon
{
  /// <summary>
  /// S3 back end; every operation maps to one call on the AWS client and reports success only on
  /// HTTP 200.
  /// </summary>
  public class AmazonClient : StorageClient
  {
    /// <summary>S3Client que concentra toda a interação com o amazon aws</summary>
    private IAmazonS3 _s3Client;

    public AmazonClient(IAmazonProperties props)
      : base(props)
    {
      // inicializo o cliente amazon s3
      _s3Client = new AmazonS3Client(props.AwsAccessKey, props.AwsSecretKey, RegionEndpoint.GetBySystemName(props.AwsRegionEndpoint));
      // Runs after the client is built, so the cleanup can already reach the store.
      DoCleanup();
    }

    /// <summary>Retorna a lista dos buckets.</summary>
    /// <returns>Lista com os nomes dos buckets</returns>
    public override List<string> ListContainers()
    {
      ListBucketsResponse response = _s3Client.ListBuckets();
      List<string> bucketList = new List<string>();
      // A non-200 listing yields an empty list rather than an exception, so empty can mean failure
      // as well as no buckets.
      if (response.HttpStatusCode == HttpStatusCode.OK)
        response.Buckets.ForEach(bucket =>
          {
            bucketList.Add(bucket.BucketName);
          });
      return bucketList;
    }

    /// <summary>Retorna a lista dos arquivos existentes em um bucket (simple container).</summary>
    /// <param name="bucket">Nome do Container</param>
    /// <returns>Lista dos arquivos do container</returns>
    public override List<string> ListFiles(string bucket)
    {
      ListObjectsResponse response = _s3Client.ListObjects(bucket);
      List<string> fileList = new List<string>();
      // As with buckets, a non-200 response returns an empty list instead of throwing.
      if (response.HttpStatusCode == HttpStatusCode.OK)
        response.S3Objects.ForEach(s3Object =>
          {
            fileList.Add(s3Object.Key);
          });
      return fileList;
    }

    /// <summary>Deleta um arquivo do armazenamento em cloud</summary>
    /// <param name="bucket">Nome do bucket</param>
    /// <param name="key">Nome da chave (arquivo)</param>
    /// <returns>True se o arquivo foi deletado, false caso contrario</returns>
    public override bool DeleteFile(string bucket, string key, bool wasOngoing = false)
    {
      DeleteObjectResponse response = _s3Client.DeleteObject(bucket, key);
      return response.HttpStatusCode == HttpStatusCode.OK;
    }

    /// <summary>Renomeia um arquivo em cloud</summary>
    /// <param name="sourcePath">Caminho do arquivo origem</param>
    /// <param name="destPath">Caminho do arquivo destino</param>
    /// <returns>True se o arquivo foi renomeado, false caso contrario</returns>
    /// <exception cref="ArgumentException">Exceção disparada caso os caminhos não estejam num formato valido</exception>
    public override bool RenameFile(string sourcePath, string destPath)
    {
      string sourceBucket, sourceKey;
      try
      {
        // The first segment is the bucket; the second split keeps any further slashes inside the
        // key, e.g. "b/x/y.txt" gives bucket "b" and key "x/y.txt".
        sourceBucket = sourcePath.Split('/')[0];
        sourceKey = sourcePath.Split(new[] { '/' }, 2)[1];
      }
      catch (Exception)
      {
        // A path with no slash has no index 1, and the resulting exception is reported here as a
        // format error.
        throw new ArgumentException("Incorrect sourcePath! It must follow the bucket/key format!");
      }
      string destBucket, destKey;
      try
      {
        destBucket = destPath.Split('/')[0];
        destKey = destPath.Split(new[] { '/' }, 2)[1];
      }
      catch (Exception)
      {
        throw new ArgumentException("Incorrect destionationPath! It must follow the bucket/key format!");
      }

      // S3 has no rename, so it is done as a copy followed by a delete of the source.
      CopyObjectResponse response = _s3Client.CopyObject(sourceBucket, sourceKey, destBucket, destKey);
      if (response.HttpStatusCode == HttpStatusCode.OK)
      {
        //Se a copia foi bem sucedida deleta o fonte
        if (DeleteFile(sourceBucket, sourceKey))
          return true;
        //Se nao conseguiu deletar o original ele remove a copia
        DeleteFile(destBucket, destKey);
      }

      //Retorno de erro, seja porque a copia nao foi bem sucedida ou porque nao foi possivel deletar o arquivo original
      return false;
    }

    /// <summary>Verifica se um arquivo existe em cloud</summary>
    /// <param name="bucketName">Nome do bucket</param>
    /// <param name="key">Nome do arquivo</param>
    /// <returns>True se o arquivo existe, false caso contrario</returns>
    public override bool FileExists(string bucketName, string key)
    {
      try
      {
        // A missing object surfaces as an AmazonS3Exception rather than as a status code, hence
        // the catch.
        GetObjectMetadataResponse response = _s3Client.GetObjectMetadata(bucketName, key);
        return response.HttpStatusCode == HttpStatusCode.OK;

      }
      catch (AmazonS3Exception)
      {
        return false;
      }
    }

    /// <summary>Realiza upload de um arquivo do armazenamento em disco para cloud</summary>
    /// <param name="bucketName">Nome do bucket, se não existir será criado</param>
    /// <param name="key">Chave que identifica o arquivo no bucket</param>
    /// <param name="fileToUpload">Caminho do arquivo em disco</param>
    /// <returns>True caso o arquivo seja carregado com sucesso, false caso contrario</returns>
    protected override bool InternalUploadFile(string bucketName, string key, FileInfo fileToUpload)
    {
      PutObjectRequest putRequest = new PutObjectRequest
      {
        BucketName = bucketName,
        Key = key,
        FilePath = fileToUpload.FullName,
        AutoCloseStream = true
      };

      PutObjectResponse response = _s3Client.PutObject(putRequest);
      return response.HttpStatusCode == HttpStatusCode.OK;
    }

    public override bool HasConnectivity()
    {
      return true;
    }
  }
}
