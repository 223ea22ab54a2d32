namespace Lantavia.Business.License
{
    // داده‌ بک‌اپ snippet PEM public key
    public static class PublicKeyStore
    {
        // توجه: این همان RFC7468 PEM است که از private key استخراج شده
        public const string PublicKeyPem = @"
-----BEGIN PUBLIC KEY-----
MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAxUKFegXt6IDs1Kqd8kHV
PQ5FIa5oCOQOratuQagZ7spaD6IJhqMXqJ967yWSgIhFB+7BWy5/YBNwf65S70nb
+a43o/jr7fki/9sV5SrmQ9ipwOA5qahkzBtNWOYjs54jMSLSqB9OTbiuUoO/L9X6
CUyC4/pADcZ2+5msyHd9V+UwFZCubzihCswdjsxrsGsihmBGUqJlsC9IgyJVUAmk
zLNPIlIBOldjX8qVgMcUJRU0f9Q4PTjYouHZMIkFhQ9uPAsAPZ33cB+Aj0NAXsaS
ikkmzdKl1pzwM4eSR5aKVs9nUY+dKXeyMylnqnFwBCP2QDel2E9a0sRRjNT9HW3N
DQIDAQAB
-----END PUBLIC KEY-----";
    }
}
