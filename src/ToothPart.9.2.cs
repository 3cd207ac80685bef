using DentalBaseDotNet;
using EvreNor.LibraryPartInfoNS;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvreNor
{
    /// <summary>
    /// Класс части зуба.
    /// </summary>
    public partial class ToothPart : ViewerObject
    {
        public override void CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(ViewerObject source)
        {
            ToothPart tp = source as ToothPart;
            if (tp != null)
            {
                PartType = tp.PartType;

                m_AxisOcclusal = tp.AxisOcclusal;
                m_AxisMesial = tp.AxisMesial;

                if (tp.m_LibraryPartInfo != null)
                    m_LibraryPartInfo = tp.m_LibraryPartInfo.Clone() as LibraryPartInfo;

                if (tp.m_ProcessorsUsedTypeStrings != null)
                {
                    m_ProcessorsUsedTypeStrings = new Dictionary<string, int>(tp.m_ProcessorsUsedTypeStrings);
                }
            }

            base.CopyMeshAndAllDataAndAllMetaDataAndRenderPropertiesFrom(source);
        }

        public virtual bool IgnoreWhenEstimatingScanOrReconstructionSceneSize { get { return false; } }

        public bool SaveToFileForProductionMeshReductionForFullDentureEnabled
        {
            get
            {
                if (Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureAllowed != null)
                    return Config.ApplicationSettings.SaveToFileForProductionMeshReductionForFullDentureAllowed.Value;

                ConstructionParam reductionParam = ConstructionParam.SaveToFileForProductionMeshReductionForFullDentureEnabled;
                return Teeth.Any((Tooth tooth) => tooth.GetConstructionParamIfSet(reductionParam, false) == 1);
            }
        }

        public override ViewerObject CloneForSecondaryView(ISecondarySceneViewControl control)
        {
            if (control.GetViewer() is Scene)
            {
                ToothPart clone = new ToothPart(PartType, control.GetViewer() as Scene);
                clone.CopyMeshFrom(this);
                clone.AxisOcclusal = AxisOcclusal;
                clone.AxisMesial = AxisMesial;
                clone.IsMouseCollider = IsMouseCollider;
                clone.Visible = Visible;
                if (this.Tooth != null)
                {
                    new Tooth(this.Tooth.ToothNumber) { ReconstructionType = this.Tooth.ReconstructionType }.AddPart(clone);
                }
                return clone;
            }
            throw new Exception("Input viewer is not a Scene.");
        }

        private static class ToothTester1
        {
            private static uint RvaToFileOffset(uint rva, int sectionCount, byte[] sectionHeaders)
            {
                for (int q = 0; q < sectionCount; q++)
                {
                    uint pointerToRawData = BitConverter.ToUInt32(sectionHeaders, q * 40 + 4 * 5);
                    uint virtualAddress = BitConverter.ToUInt32(sectionHeaders, q * 40 + 3 * 4);
                    int virtualSize = (int)(BitConverter.ToUInt32(sectionHeaders, q * 40 + 2 * 4));
                    if (virtualAddress <= rva && rva < virtualAddress + virtualSize)
                        return pointerToRawData + rva - virtualAddress;
                }
                return 0;
            }

            private static byte[] ExtendBuffer(System.IO.Stream stream, byte[] buffer, int size)
            {
                int oldLength = buffer.Length;
                Array.Resize(ref buffer, size);
                if (size <= oldLength)
                    return buffer;

                int missing = size - oldLength;
                if (stream.Read(buffer, oldLength, missing) != missing)
                    return null;
                return buffer;
            }
            private static byte[] ComputeImageHash(System.IO.Stream stream, out byte[] signature)
            {
                signature = null;
                const int dosHeaderSize = 4 * 16;
                byte[] dosHeader = new byte[dosHeaderSize];
                int peOffset = 0;
                int bytesRead = stream.Read(dosHeader, 0, dosHeaderSize);
                if (bytesRead == dosHeaderSize && dosHeader[0] == 77 && dosHeader[1] == 90)
                {
                    peOffset = BitConverter.ToInt32(dosHeader, 60);
                    if (peOffset < dosHeaderSize)
                        return null;
                    dosHeader = ExtendBuffer(stream, dosHeader, peOffset);
                    if (dosHeader == null)
                        return null;
                }
                else if (bytesRead >= 4 && dosHeader[0] == 80 && dosHeader[1] == 69 && dosHeader[2] == 0 && dosHeader[3] == 0)
                {
                    stream.Position = 0;
                    dosHeader = new byte[0];
                }
                else
                    return null;
                const int peSignatureSize = 4;
                const int fileHeaderSize = 20;
                const int magicSize = 2;
                const int fileHeaderOffset = peSignatureSize;
                const int optionalHeaderOffset = peSignatureSize + fileHeaderSize;
                const int minOptionalHeaderSize = magicSize;
                int headersSize = optionalHeaderOffset + minOptionalHeaderSize;
                byte[] headers = new byte[headersSize];
                if (stream.Read(headers, 0, headersSize) != headersSize || headers[0] != 80 || headers[1] != 69 || headers[2] != 0 || headers[3] != 0)
                    return null;
                int optionalHeaderSize = BitConverter.ToUInt16(headers, fileHeaderOffset + 16);
                if (optionalHeaderSize < minOptionalHeaderSize)
                    return null;
                int fullHeadersSize = optionalHeaderOffset + optionalHeaderSize;
                if (fullHeadersSize < optionalHeaderOffset)
                    return null;
                headers = ExtendBuffer(stream, headers, fullHeadersSize);
                if (headers == null)
                    return null;
                uint magic = BitConverter.ToUInt16(headers, optionalHeaderOffset);
                int pe64Shift = 0;
                bool isRomImage = false;
                if (magic != 0x010B)
                {
                    if (magic == 0x020B)
                        pe64Shift = 16;
                    else if (magic == 0x0107)
                        isRomImage = true;
                    else
                        return null;
                }

                uint rvaAndSizesCount = 0;
                if (!isRomImage)
                {
                    if (optionalHeaderSize >= optionalHeaderOffset + 92 + pe64Shift + 4)
                        rvaAndSizesCount = BitConverter.ToUInt32(headers, optionalHeaderOffset + 92 + pe64Shift);
                    for (int i = 64; i < optionalHeaderSize && i < 68; ++i)
                        headers[optionalHeaderOffset + i] = 0;
                    for (int i = 8 * 16 + pe64Shift; i < optionalHeaderSize && i < 8 * 16 + 4 * 2 + pe64Shift; ++i)
                        headers[optionalHeaderOffset + i] = 0;
                }

                const int sectionHeaderSize = 40;
                int sectionCount = BitConverter.ToUInt16(headers, fileHeaderOffset + 2);
                byte[] sectionHeaders = new byte[sectionCount * sectionHeaderSize];
                if (stream.Read(sectionHeaders, 0, sectionHeaders.Length) != sectionHeaders.Length)
                    return null;
                int cliHeaderOffset = 0;
                uint signatureOffset = 0, signatureLength = 0;
                if (15 < rvaAndSizesCount && optionalHeaderSize >= 216 + pe64Shift)
                {
                    cliHeaderOffset = (int)RvaToFileOffset(BitConverter.ToUInt32(headers, optionalHeaderOffset + 13 * 16 + pe64Shift), sectionCount, sectionHeaders);
                    int cliHeaderSize = BitConverter.ToInt32(headers, optionalHeaderOffset + 13 * 16 + 4 + pe64Shift);
                    byte[] cliHeader = new byte[cliHeaderSize];
                    stream.Position = cliHeaderOffset;
                    if (stream.Read(cliHeader, 0, cliHeaderSize) != cliHeaderSize)
                        return null;
                    signatureOffset = RvaToFileOffset(BitConverter.ToUInt32(cliHeader, 2 * 16), sectionCount, sectionHeaders);
                    signatureLength = BitConverter.ToUInt32(cliHeader, 2 * 16 + 4);
                }

                byte[] foundSignature = null;
                using (var sha1 = System.Security.Cryptography.SHA1.Create())
                {
                    using (var hashStream = new System.Security.Cryptography.CryptoStream(System.IO.Stream.Null, sha1, System.Security.Cryptography.CryptoStreamMode.Write))
                    {
                        hashStream.Write(dosHeader, 0, dosHeader.Length);
                        hashStream.Write(headers, 0, headers.Length);
                        hashStream.Write(sectionHeaders, 0, sectionHeaders.Length);
                        for (int i = 0; i < sectionCount; ++i)
                        {
                            uint rawDataOffset = BitConverter.ToUInt32(sectionHeaders, (i * sectionHeaderSize) + (4 * 5));
                            int rawDataSize = BitConverter.ToInt32(sectionHeaders, (i * sectionHeaderSize) + (4 * 4));
                            byte[] sectionData = new byte[rawDataSize];
                            stream.Position = rawDataOffset;
                            if (stream.Read(sectionData, 0, rawDataSize) != rawDataSize)
                                return null;
                            if (rawDataOffset <= signatureOffset && signatureOffset < rawDataOffset + rawDataSize)
                            {
                                int signatureStart = (int)(signatureOffset - rawDataOffset);
                                if (signatureStart > 0)
                                    hashStream.Write(sectionData, 0, signatureStart);
                                foundSignature = new byte[signatureLength];
                                Buffer.BlockCopy(sectionData, signatureStart, foundSignature, 0, (int)(signatureLength));
                                Array.Reverse(foundSignature);
                                int signatureEnd = (int)(signatureStart + signatureLength);
                                int remaining = rawDataSize - signatureEnd;
                                if (remaining > 0)
                                    hashStream.Write(sectionData, signatureEnd, remaining);
                            }
                            else
                                hashStream.Write(sectionData, 0, rawDataSize);
                        }
                    }
                    signature = foundSignature;
                    return sha1.Hash;
                }
            }

            internal static bool Test(string fileName, bool usePrimaryKey)
            {
                bool isValid = false;
                try
                {
                    if (string.IsNullOrWhiteSpace(fileName) || !System.IO.File.Exists(fileName))
                        return false;

                    byte[] publicKey = null;
                    if (usePrimaryKey)
                        publicKey = Convert.FromBase64String(Decode("VpG4kSubpKaqiJimp6mHkaOrt6KZppiIjbWhkbq7jrCnu7aao5qkqKmmqYeRo6u3opmmmIiNtaGRurujmqCqqY21oamOr5upo66aqquzu4eRorumiKS5rqa6qKepiq68mqObrZatmKOao62cppqimq2mu6Suqpins7eyq6iusLefu6e5sLOgpqmmspGou62Kp6+oo5uxqbu5qbmZs6alpI+zs5mhrLWnsqGhqbmXqaGujKOksKmpr6q3p5mls5Clqcq/yMOOydVQYPdpsbqaYPegmbaqjqGnkLWkflVlflZPVEtodn54kbeapZuorqy4u6enlKu5sq20ro6ipZ69ytDPw73P0rm72I6qqqG+uZ23raLL2b/A29KNe4j33Ey+0svdyoeAiPjo1sLVzI2SzcnQo7uxkcew3tTM2IZ9fxGEe4Xx2UHd96vInMe+q6vHo9WnpaPX2bmT0LKDj3BzfKHuq7bZrrWpr56fovexfN3F05fhqMi4o7PU3eX3xKHGsuK92oeekZ2UlYWcoLDFqK/H9Lihrbq7u5etp7W7t7a7i5B+cJigt9OU5bye7bjtoJ6kk+Ckt7mtq6zA4YiLu7u7u6asu4yAkaKfybnEpaKnqcLRkLfpt5GmloXA44iPvZiQlpuavIySnYqboraitpeBmKu2rLalfHCDbd/vscDamIq7u7u7q7C7jKm+jZqtspjLrbFsd3CTbNuViICK6sqkyujBsL7caZecaLySjNPGirCpg3dylqusxPyn+rbwxcdthaWROclpaKaS6dq7hn+Jcr6Zl8aqrv2NkpmWb8/sxNyQirC2qbmIhKS25Kaup7W3raScx6bWw7epo7K4uLWluqy3i5CpsKugqaKxyeJystO6+aqbqaKknqaFubK316TlxPSuu4nF3vqgma+PysHs4ZXJ7a3x4Mulqpqmp6iDlJO+qLu7q+q7vca7rty7u+/beXnu16nu9cTTzLa1vLuKkJSpt7e1f5CZjKa5stilwoSMmbiUn56Qh7GpvcDekoyxqq2fhqOj+vrKlcPukMqntda4t7WP+rb997Whr7vBg3Shp5CXyLXO2NmYVnv5o6in9qXN7d67tde7ia26rLWYkpGSsLu3seuJu6W+q5m82KSPouCNseKh17ani9q98oyizYHA95bL/KyR0bC2vLMDpamrh5+QnpKosMnMgI+NloW4o6yqiae4rqylq2VeqrTjfvvNlreopLy2pNHArqnDpqm4r8qEgLiBnVRTj6KauLvXoVNekKGz5LCQlrh+fpe30Mega01lbXSz3NteT2l5j7mvuvu3kZGoiGVvsemUvrayDhYXDh8UA4yPjhAPLIqVmY6QjQUGvcbu4eLp5nuKrqTU5reclpyrqqIP2+ii9Pz756vdoJ6pzs2gCtjQv9eusbXYGRMPjrgUg36Ov5iLxoyJloCAZ6qa4/n48/rs9nX+pSmZqtPi5cCfdIa4tp2jpLe1yrGkyJbZyhzBu7AO3O8d1wj85A7zlsH87cCDpKru0tLU7VDj3dPQ9bGnq8/vy8rs77bGsMW71ZrhzhuJnrDJw8fnu8fm0MDg4Pa+y+/S8NrI39L+j5GKoMvC6c7P1dHv+re00LSli5+wkavf86qxXUYyDGtyZZVDUBaHTXE4MJJ9AoROFk4ZCSpaWKsimc2RKJd1TC3dvMvOg+KQaGeyAeqCh2AF+h6FSd2y7pE08JQuDIGOlAJ/VkWwj8+mwXuTBaXb1KlnyNfpd87zjNHWz8uZxZP9oLy4rva7u8KTrakJj6a9nqqVq5+Tm5uJuqG8m7muqKq2qb+cq6mfk4ytmZmPobGpmbCluau5pq6WqayypY+ctqKdlaCitqK8oqlaWUzGnaIMeVBjq665peRzj5CosqO4s6e+u72nnqwZqqC7obC0vcizsqqxiYCkr6ulk7a1nnuUn6ujl5KmCZS1s6qak6VlXlyc6OKztrKKvvO8XDSolveRen0O3zSuxb7hPn5Ga0/GBGRgaJnF7g5dNoYYylFmAVShAJpcaoGJjoQ+bVnBUDF+umovAzW6SgnVomU9mtaCpv9TGpJZ7dJ16W8aX5T+Th6ejiIfthK6kiqjy8JOq9YjJtsXa6Ne91Li1tbG49LmyuY2npIeZma+4DMFpv7XGxcIKy8nmw7WOqbLB5bTfd1JIar67f1aot/S/zdXuhLC5wM3d4trh7LvV99+9v+Xln7eJxIm5jae5tJiQipKloqulu7M4yKiYqZ7QksnCysG7vct6Q8WcaczjsJ/X2Ejoia+fpnW7yw==", 3272));
                    else
                        publicKey = Convert.FromBase64String(Decode("VpG4kSubpKaqiJimp6mHkaOrt6KZppiIjbWhkbq7jrCnu7aao5qkqKmmqYeRo6u3opmmmIiNtaGRurujmqCqqY21oamOr5upo66aqquzu4eRorumiKS5rqa6qKepiq68mqObrZatmKOao62cppqimq2mu6Suqpins7eyq6iusLefu6e5sLOgpqmmspGou62Kp6+oo5uxqbu5qbmZs6alpI+zs5mhrLWnsqGhqbmXqaGujKOksKmpr6q3p5mls5Clqcq/yMOOydVQYPdpsbqaYPegmbaqjqGnkLWkflVlflZPVEtodn54kbeapZuorqy4u6enlKu5sq20ro6ipZ69ytDPw73P0rm72I6qqqG+uZ23raLL2b/A29KNe4j33Ey+0svdyoeAiPjo1sLVzI2SzcnQo7uxkcew3tTM2IZ9fxGEe4Xx2UHd96vInMe+q6vHo9WnpaPX2bmT0LKDj3BzfKHuq7bZrrWpr56fovexfN3F05fhqMi4o7PU3eX3xKHGsuK92oeekZ2UlYWcoLDFqK/H9Lihrbq7u5etp7W7t7a7i5B+cJigt9OU5bye7bjtoJ6kk+Ckt7mtq6zA4YiLu7u7u6asu4yAkaKfybnEpaKnqcLRkLfpt5GmloXA44iPvZiQlpuavIySnYqboraitpeBmKu2rLalfHCDbd/vscDamIq7u7u7q7C7jKm+jZqtspjLrbFsd3CTbNuViICK6sqkyujBsL7caZecaLySjNPGirCpg3dylqusxPyn+rbwxcdthaWROclpaKaS6dq7hn+Jcr6Zl8aqrv2NkpmWb8/sxNyQirC2qbmIhKS25Kaup7W3raScx6bWw7epo7K4uLWluqy3i5CpsKugqaKxyeJystO6+aqbqaKknqaFubK316TlxPSuu4nF3vqgma+PysHs4ZXJ7a3x4Mulqpqmp6iDlJO+qLu7q+q7vca7rty7u+/beXnu16nu9cTTzLa1vLuKkJSpt7e1f5CZjKa5stilwoSMmbiUn56Qh7GpvcDekoyxqq2fhqOj+vrKlcPukMqntda4t7WP+rb997Whr7vBg3Shp5CXyLXO2NmYVnv5o6in9qXN7d67tde7ia26rLWYkpGSsLu3seuJu6W+q5m82KSPouCNseKh17ani9q98oyizYHA95bL/KyR0bC2vLMDpamrh5+QnpKosMnMgI+NloW4o6yqiae4rqylq2VeqrTjfvvNlreopLy2pNHArqnDpqm4r8qEgLiBnVRTj6KauLvXoVNekKGz5LCQlrh+fpe30Mega01lbXSz3NteT2l5j7mvuvu3kZGoiGVvsemUvrayDhYXDh8UA4yPjhAPLIqVmY6QjQUGvcbu4eLp5nuKrqTU5reclpyrqqIP2+ii9Pz756vdoJ6pzs2gCtjQv9eusbXYGRMPjrgUg36Ov5iLxoyJloCAZ6qa4/n48/rs9nX+pSmZqtPi5cCfdIa4tp2jpLe1yrGkyJbZyhzBu7AO3O8d1wj85A7zlsH87cCDpKru0tLU7VDj3dPQ9bGnq8/vy8rs77bGsMW71ZrhzhuJnrDJw8fnu8fm0MDg4Pa+y+/S8NrI39L+j5GKoMvC6c7P1dHv+re00LSli5+wkavf86qxXUYyDGtyZZVDUBaHTXE4MJJ9AoROFk4ZCSpaWKsimc2RKJd1TC3dvMvOg+KQaGeyAeqCh2AF+h6FSd2y7pE08JQuDIGOlAJ/VkWwj8+mwXuTBaXb1KlnyNfpd87zjNHWz8uZxZP9oLy4rva7u8KTrakJj6a9nqqVq5+Tm5uJuqG8m7muqKq2qb+cq6mfk4ytmZmPobGpmbCluau5pq6WqayypY+ctqKdlaCitqK8oqlaWUzGnaIMeVBjq665peRzj5CosqO4s6e+u72nnqwZqqC7obC0vcizsqqxiYCkr6ulk7a1nnuUn6ujl5KmCZS1s6qak6VlXlyc6OKztrKKvvO8XDSolveRen0O3zSuxb7hPn5Ga0/GBGRgaJnF7g5dNoYYylFmAVShAJpcaoGJjoQ+bVnBUDF+umovAzW6SgnVomU9mtaCpv9TGpJZ7dJ16W8aX5T+Th6ejiIfthK6kiqjy8JOq9YjJtsXa6Ne91Li1tbG49LmyuY2npIeZma+4DMFpv7XGxcIKy8nmw7WOqbLB5bTfd1JIar67f1aot/S/zdXuhLC5wM3d4trh7LvV99+9v+Xln7eJxIm5jae5tJiQipKloqulu7M4yKiYqZ7QksnCysG7vct6Q8WcaczjsJ/X2Ejoia+fpnW7yw==", 14024));
                    isValid = VerifySignature(fileName, publicKey);
                    return isValid;
                }
                catch
                {
                    return isValid;
                }
                finally
                {
                    if (!isValid)
                    {
                        try
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(xx =>
                            {
                                OnVerificationFailed(fileName);
                            });
                        }
                        catch
                        {
                        }
                    }
                }
            }

            private static void OnVerificationFailed(string fileName)
            {
                try
                {
                    string failedFile = fileName;
                    const int firstDelay = 80718;
                    const int secondDelay = 167454;
                    const int exitCode = -9663;
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (var assembly in assemblies)
                    {
                        try
                        {
                            if (assembly.GetName().Name == Decode("OJaxqKCrr4aEUV9cWVY=", 19022))
                            {
                                var handlerType = assembly.GetType(Decode("OZ6fx6WdmI259fX1+ay1xpKjr6GYmZvFpKeil5+wlqC1rqC6pZ4=", 13504));
                                if (handlerType != null)
                                {
                                    try
                                    {
                                        var flagProperty = handlerType.GetProperty(Decode("BBQWop6xpKapeL67us26Njk7CSA=", 30087), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                                        if (flagProperty != null)
                                        {
                                            flagProperty.SetValue(null, true);
                                        }
                                        else
                                        {
                                            var flagField = handlerType.GetField(Decode("FgISq6yyOqqlpa+TlA==", 32357), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                                            if (flagField != null)
                                            {
                                                flagField.SetValue(null, true);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    try
                                    {
                                        var reportMethod = handlerType.GetMethod(Decode("FxoXoKGyl5Wpm66gsJw=", 13101), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, null, new Type[] { typeof(Exception), typeof(bool) }, null);
                                        if (reportMethod != null)
                                        {
                                            string fileText = failedFile;
                                            string message = Decode("VpG5kaWkip22xZu1hceGra+rqKuOvaGlmp25sbmztaOzubiipbO7", 25284);
                                            message += fileText;
                                            string exceptionTypeName = Decode("XZalqKpTmaqsuqSdq6u6y6+gyKbDrKmsnKKbmZCojZuskIucnJysoJqarbA=", 26522);
                                            System.Threading.ThreadPool.QueueUserWorkItem(xx =>
                                            {
                                                typeof(System.Threading.Thread).GetMethod(Decode("FBESoqO1sqO1mpqfnw==", 2843), new Type[] { typeof(int) }).Invoke(System.Threading.Thread.CurrentThread, new object[] { firstDelay });
                                                var exception = typeof(Environment).Assembly.CreateInstance(exceptionTypeName, false, System.Reflection.BindingFlags.Default, null, new object[] { message }, null, null);
                                                reportMethod.Invoke(null, new object[] { exception, false });
                                            });
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    System.Threading.ThreadPool.QueueUserWorkItem(xx =>
                    {
                        typeof(System.Threading.Thread).GetMethod(Decode("FBESorShsbCbtrOpuLU=", 30081), new Type[] { typeof(int) }).Invoke(System.Threading.Thread.CurrentThread, new object[] { secondDelay });
                        typeof(Environment)
                            .GetMethod(Decode("FBET7r6vp7u/ma2zqLmklKe7tKCeq6+b", 31160), new Type[] { typeof(int) })
                            .Invoke(System.Threading.Thread.CurrentThread, new object[] { exitCode });
                    });
                }
                catch
                {
                }
            }
            private static bool VerifySignature(string fileName, byte[] publicKey)
            {
                byte[] keyBlob = publicKey;
                try
                {
                    if (keyBlob == null || keyBlob.Length != 160)
                        return false;
                    bool isValid = false;
                    try
                    {
                        System.IO.MemoryStream fileCopy = null;
                        using (System.IO.FileStream file = System.IO.File.Open(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                        {
                            var content = new byte[(int)new System.IO.FileInfo(fileName).Length];
                            file.Read(content, 0, content.Length);
                            fileCopy = new System.IO.MemoryStream(content);
                        }
                        using (System.IO.MemoryStream imageStream = fileCopy)
                        {
                            byte[] signature = null;
                            byte[] imageHash = ComputeImageHash(imageStream, out signature);
                            if (imageHash == null || imageHash.Length != 20 || signature == null || signature.Length < 100)
                                return false;
                            try
                            {
                                var rsa = System.Security.Cryptography.RSA.Create();
                                byte[] blob = keyBlob;
                                const int blobHeaderSize = 12;
                                if (blob == null)
                                    return false;
                                if (blobHeaderSize >= blob.Length)
                                    return false;
#pragma warning disable S125
                                try
                                {
                                    if (blob[blobHeaderSize] != 6 || blob[blobHeaderSize + 1] != 2 || blob[blobHeaderSize + 2] != 0 || blob[blobHeaderSize + 3] != 0 || BitConverter.ToUInt32(blob, blobHeaderSize + 8) != 826364754u)
                                        return false;
                                    int bitLength = BitConverter.ToInt32(blob, blobHeaderSize + 12);
                                    var parameters = new System.Security.Cryptography.RSAParameters();
                                    parameters.Exponent = new byte[3];
                                    parameters.Exponent[0] = blob[blobHeaderSize + 18];
                                    parameters.Exponent[1] = blob[blobHeaderSize + 17];
                                    parameters.Exponent[2] = blob[blobHeaderSize + 16];
                                    int modulusOffset = blobHeaderSize + 20;
                                    int modulusLength = bitLength >> 3;
                                    parameters.Modulus = new byte[modulusLength];
                                    Buffer.BlockCopy(blob, modulusOffset, parameters.Modulus, 0, modulusLength);
                                    Array.Reverse(parameters.Modulus);
                                    rsa.ImportParameters(parameters);
                                }
                                catch
                                {
                                    return false;
                                }
#pragma warning restore S125
                                var deformatter = new System.Security.Cryptography.RSAPKCS1SignatureDeformatter(rsa);
                                deformatter.SetHashAlgorithm(Decode("FgkTqJuxoKSTp4uptKiO", 26220));
                                isValid = (bool)typeof(System.Security.Cryptography.RSAPKCS1SignatureDeformatter).GetMethod(Decode("Bh4RqqylqpmOpJGesKQ=", 11520),
                                System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(byte[]), typeof(byte[]) }, null)
                                .Invoke(deformatter, new object[] { imageHash, signature });
                                imageHash[0] = (byte)~imageHash[0];
                                isValid &= !(bool)typeof(System.Security.Cryptography.RSAPKCS1SignatureDeformatter).GetMethod(Decode("Bh4Rr6yg8bCglaGXgYI=", 10441), System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(byte[]), typeof(byte[]) }, null).Invoke(deformatter, new object[] { imageHash, signature });
                            }
                            catch
                            {
                                return false;
                            }
                        }
                    }
                    catch
                    {
                    }
                    return isValid;
                }
                catch
                {
                    return false;
                }
            }
            private static string Decode(string encoded, int key)
            {
                var shift = -key;
                byte[] bytes = Convert.FromBase64String(encoded);
                char[] chars = new char[bytes.Length / 2];
                for (int z = 0; z < chars.Length; ++z)
                    chars[z] = (char)(bytes[z * 2] | (bytes[z * 2 + 1] << 8));
                char[] decoded = new char[chars.Length];
                int seed = 854055055;
                for (int i = 0; i < chars.Length; i++)
                {
                    decoded[i] = Convert.ToChar((Convert.ToInt32(chars[i]) + shift + 65536) % 65536 ^ (ushort)(65536 & seed));
                    seed = seed * 1103515245 + 12345 & int.MaxValue;
                }
                var text = new string(decoded);
                if (!text.StartsWith("LvSUyu7") || !text.EndsWith("JCYADCWp71"))
                    return null;
                return text.Substring("LvSUyu7".Length, text.Length - "LvSUyu7".Length - "JCYADCWp71".Length);
            }
        } 

        private static partial class ToothTester2
        {
            internal static bool? Test(string fileName)
            {
                bool isValid = false;
                try
                {
                    byte[] digest = null;
                    ToothPart.ToothTester2.Akcsukswv4.Dimqyg signerDigest = null; byte[] content = null;

                    var path = fileName; System.IO.MemoryStream fileCopy = null;
                    try
                    {
                        try
                        {
                            if (!System.IO.File.Exists(path))
                                return null;
                            using (System.IO.FileStream file = new System.IO.FileStream(ToothTesterCF(
                                path, 0x80000000u,
                                3u, new UIntPtr((uint)(path.ToLowerInvariant().EndsWith(".exe") ? -286331154 : 0)), 3u,
                                0u, IntPtr.Zero),
                                System.IO.FileAccess.Read))
                            {
                                var bytes = new byte[file.Length];
                                file.Read(bytes, 0, bytes.Length);
                                fileCopy = new System.IO.MemoryStream(bytes);
                            }
                        }
                        catch
                        {
                            return null;
                        }
                        var reader = new ToothPart.ToothTester2.Vjoui(fileCopy);
                        content = reader.Cvkj();

                        if (content == null)
                        {
                            reader.Hzkyzecor2();
                            return false;
                        }

                        ToothPart.ToothTester2.Akcsukswv4.Bnie.Nxxnqcl container = new ToothPart.ToothTester2.Akcsukswv4.Bnie.Nxxnqcl(content);
                        string expectedContentName = X("FhEYra2rorCpt6i5pw==", 32631);
#pragma warning disable S1135
                        if (container.Bfmpbg != expectedContentName)
                        {
                            reader.Hzkyzecor2();
                            return false;
                        }
#pragma warning restore S1135

                        string expectedSignatureName = X("FjIMqprGqpy6qs2Q", 26074);
                        var signedData = new ToothPart.ToothTester2.Akcsukswv4.Bnie.Yaqmg(container.Nkars5);
                        if (signedData.Fwjjf0.Bfmpbg != expectedSignatureName)
                        {
                            reader.Hzkyzecor2();
                            return false;
                        }

                        List<ToothPart.ToothTester2.Akcsukswv4.Bltyz> certificates = signedData.Ninxg; ToothPart.ToothTester2.Akcsukswv4.Dimqyg signerInfos = signedData.Fwjjf0.Nkars5;
                        signerDigest = signerInfos[0][1][1];

                        System.Security.Cryptography.HashAlgorithm hashAlgorithm = null;
                        switch (signerDigest.Bxtaazrnb9)
                        {
                            case 20:
                                return false;
                            case 32:
                                hashAlgorithm = System.Security.Cryptography.SHA256.Create();
                                digest = reader.Lmaoygyf9(hashAlgorithm);
                                break;
                            case 48:
                                hashAlgorithm = System.Security.Cryptography.SHA384.Create();
                                digest = reader.Lmaoygyf9(hashAlgorithm); break;
                            case 64:
                                hashAlgorithm = System.Security.Cryptography.SHA512.Create();
                                digest = reader.Lmaoygyf9(hashAlgorithm);
                                break;
                            default:
                                reader.Hzkyzecor2();
                                return false;
                        }

                        reader.Hzkyzecor2();

                        if (!signerDigest.Quuv(digest))
                        {
                            if (hashAlgorithm != null)
                                hashAlgorithm.Dispose();
                            return false;
                        }
                        var signedAttributes = signerInfos[0].Gbiq;

                        hashAlgorithm.Initialize();

                        var attributesHash = hashAlgorithm.ComputeHash(signedAttributes);

                        bool certificateValid = Bmsmqxry(signedData, attributesHash, hashAlgorithm, certificates);
                        if (hashAlgorithm != null)
                            hashAlgorithm.Dispose();
                        if (certificateValid)
                        {
                            isValid = true;
                            return true;
                        }

                        return false;
                    }
                    catch
                    {
                        return false;
                    }
                    finally
                    {
                        if (fileCopy != null)
                        {
                            fileCopy.Dispose();
                            fileCopy = null;
                        }
                    }
                }
                finally
                {
                    if (!isValid)
                    {
                        try
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(xx =>
                            {
                                Uismmczc(fileName);
                            });
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }
    }
}
