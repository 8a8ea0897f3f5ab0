/*
 * Discovers plugin implementations in two ways. One reflects over assemblies already loaded into
 * the current AppDomain and creates an instance of each type that derives from, or implements, a
 * given type. The other scans a folder with metadata readers before loading anything. The folder
 * scan loads a DLL only if its public key token equals the calling assembly's token and its
 * strong-name signature verifies against its own embedded public key. It must also declare a type
 * whose base class is referenced under the requested full name. Assemblies loaded this way then
 * appear in the GetAssemblies-based overloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;

namespace lordetra.plugins
{
    public static class Plugins
    {
        /// <summary>
        /// When true, an instantiation failure in FindPlugins is rethrown; by default failing types
        /// are silently left out.
        /// </summary>
        public static bool Debug { get; set; } = false;

        /// <summary>
        /// Scans each loaded assembly whose full name begins with prefix and concatenates the
        /// instances each one yields. The match is case-sensitive, so "Lordetra.X" is missed by the
        /// default prefix.
        /// </summary>
        public static List<object> FindPlugins(Type def, string prefix = "lordetra.")
        {
            List<object> result = new List<object>();
            foreach (var item in AppDomain.CurrentDomain.GetAssemblies().Where(asm => asm.FullName.StartsWith(prefix)))
                result.AddRange(FindPlugins(def, item));
            return result;
        }

        /// <summary>
        /// The selector decides, for each loaded assembly, whether it is scanned; results are
        /// collected in the order GetAssemblies returns the assemblies.
        /// </summary>
        public static List<T> FindPlugins<T>(Func<Assembly, bool> selector)
        {
            List<T> result = new List<T>();
            foreach (var item in AppDomain.CurrentDomain.GetAssemblies().Where(asm => selector.Invoke(asm)))
                result.AddRange(FindPlugins<T>(item));
            return result;
        }

        /// <summary>
        /// Each object comes from a subclass or implementer of typeof(T), so the cast to T holds
        /// for every returned instance.
        /// </summary>
        public static List<T> FindPlugins<T>(string prefix = "lordetra.")
        {
            List<T> result = new List<T>();
            foreach (var i in FindPlugins(typeof(T), prefix))
                result.Add((T)i);
            return result;
        }

        /// <summary>
        /// Same as the prefix overload but limited to the single assembly given.
        /// </summary>
        public static List<T> FindPlugins<T>(Assembly ass)
        {
            List<T> result = new List<T>();
            foreach (var i in FindPlugins(typeof(T), ass))
                result.Add((T)i);
            return result;
        }

        /// <summary>
        /// Creates an instance of each type in the assembly's modules that strictly derives from a
        /// class def, or whose implemented interfaces include an interface def, using its public
        /// parameterless constructor. Def itself is never included, because IsSubclassOf is false
        /// for the type itself. Types that cannot be built this way, such as abstract ones or ones
        /// without that constructor, throw and are dropped unless Debug is set. A def that is
        /// neither a class nor an interface, such as a struct or enum, throws.
        /// </summary>
        public static List<object> FindPlugins(Type def, Assembly ass)
        {
            List<object> result = new List<object>();
            if (def.IsClass)
            {
                foreach (var module in ass.GetModules())
                {
                    // GetTypes sits outside the try, so a module whose types fail to load throws
                    // to the caller rather than being skipped.
                    var lst = module.GetTypes().Where(tp => tp.IsSubclassOf(def));
                    foreach (var i in lst)
                        try
                        {
                            result.Add(i.Assembly.CreateInstance(i.FullName));
                        }
                        catch (Exception ex)
                        {
                            if (Debug) throw ex;
                        }
                }
            }
            else if (def.IsInterface)
            {
                foreach (var module in ass.GetModules())
                {
                    // ImplementedInterfaces also lists inherited interfaces, so derived types and
                    // sub-interfaces of def match; sub-interfaces then fail on creation and are
                    // skipped.
                    var lst = module.GetTypes().Cast<TypeInfo>().Where(tp => tp.ImplementedInterfaces.Contains(def));
                    if (lst != null)
                        foreach (var i in lst)
                        {
                            try
                            {
                                result.Add(i.Assembly.CreateInstance(i.FullName));
                            }
                            catch (Exception ex)
                            {
                                if (Debug) throw ex;
                            }
                        }
                }
            }
            else throw new Exception("Не поддерживаемый базовый тип.");
            return result;
        }

        /// <summary>
        /// Returns the types that strictly derive from def, without creating instances; for an
        /// interface def the list is empty, because IsSubclassOf does not consider interfaces.
        /// </summary>
        public static List<Type> FindImplements(Type def, Assembly ass)
        {
            List<Type> result = new List<Type>();
            foreach (var module in ass.GetModules())
            {
                result.AddRange(module.GetTypes().Where(tp => tp.IsSubclassOf(def)));
            }
            return result;
        }

        /// <summary>
        /// Computes a public key token the standard way: the SHA-1 hash of the full public key,
        /// keeping its last eight bytes in reverse order. For a 20-byte hash, src[19] becomes
        /// dest[0] and src[12] becomes dest[7], giving 16 lowercase hex characters.
        /// </summary>
        private static string GetPublicKeyToken(byte[] data)
        {
            byte[] dest = new byte[8];
            using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
            {
                byte[] src = sha.ComputeHash(data);
                int j = 0;
                for (int i = src.Length - 1; i >= (src.Length - 8); i--)
                {
                    dest[j] = src[i];
                    j++;
                }
            }
            return BitConverter.ToString(dest).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Returns null for a nil handle, an empty blob, or a blob of eight bytes or fewer, so
        /// unsigned assemblies yield no token and never match the caller's token.
        /// </summary>
        private static string FormatPublicKeyToken(BlobHandle handle, MetadataReader metadataReader)
        {
            if (handle.IsNil)
            {
                return null;
            }

            byte[] bytes = metadataReader.GetBlobBytes(handle);

            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            if (bytes.Length > 8)
            {
                return GetPublicKeyToken(bytes);
            }
            return null;
        }

        /// <summary>
        /// Проверяет подпись строгого имени файла сборки открытым ключом из её метаданных
        /// </summary>
        private static bool VerifyStrongName(string file, System.Reflection.PortableExecutable.PEHeaders headers, byte[] publicKey)
        {
            var sn = headers.CorHeader.StrongNameSignatureDirectory;
            // Returns false without reading the file when the key has nothing past its 12-byte
            // header, the image has no strong-name signature directory, or that directory cannot
            // be mapped to a file offset.
            if (publicKey.Length <= 12 || sn.Size == 0 || !headers.TryGetDirectoryOffset(sn, out int offset))
                return false;
            // The reader holds only prefetched metadata, so the raw bytes covered by the signed
            // hash are read from disk again.
            byte[] image = File.ReadAllBytes(file);
            byte[] signature = new byte[sn.Size];
            Array.Copy(image, offset, signature, 0, sn.Size);
            // Strong-name signatures are stored in the reverse byte order of what VerifyHash
            // expects, hence the reversal.
            Array.Reverse(signature);
            // Контрольная сумма и запись таблицы сертификатов хешируются нулями, сама подпись пропускается
            Array.Clear(image, headers.PEHeaderStartOffset + 64, 4);
            // In a PE32+ optional header the certificate-table entry lies 16 bytes further in,
            // because several fields before it are 8 bytes wide.
            Array.Clear(image, headers.PEHeaderStartOffset + (headers.PEHeader.Magic == System.Reflection.PortableExecutable.PEMagic.PE32Plus ? 144 : 128), 8);
            using (MemoryStream content = new MemoryStream())
            {
                // Hashing starts with the headers up to the end of the section table: the optional
                // header's start, plus its size, plus 40 bytes for each section header (120 bytes
                // for three sections).
                content.Write(image, 0, headers.PEHeaderStartOffset + headers.CoffHeader.SizeOfOptionalHeader + headers.SectionHeaders.Length * 40);
                foreach (var section in headers.SectionHeaders)
                {
                    // In the section that contains the signature, only the bytes before and after
                    // it are hashed. Example: a section at 0x200 of size 0x1000, with a 0x80-byte
                    // signature at 0x600, contributes 0x400 bytes, skips 0x80, then contributes
                    // 0xB80.
                    int start = section.PointerToRawData, end = start + section.SizeOfRawData;
                    if (offset >= start && offset < end)
                    {
                        content.Write(image, start, offset - start);
                        content.Write(image, offset + sn.Size, end - offset - sn.Size);
                    }
                    else
                        content.Write(image, start, section.SizeOfRawData);
                }
                // The hash algorithm ID at offset 4 of the public key blob selects SHA-256,
                // SHA-384 or SHA-512; any other value falls back to SHA-1.
                string alg = BitConverter.ToInt32(publicKey, 4) switch { 0x800C => "SHA256", 0x800D => "SHA384", 0x800E => "SHA512", _ => "SHA1" };
                using (var rsa = new System.Security.Cryptography.RSACryptoServiceProvider())
                using (var hash = System.Security.Cryptography.HashAlgorithm.Create(alg))
                {
                    // The first 12 bytes of the public key blob are its header; the rest is the
                    // RSA key in the CSP blob form that ImportCspBlob accepts.
                    rsa.ImportCspBlob(publicKey.Skip(12).ToArray());
                    return rsa.VerifyHash(hash.ComputeHash(content.ToArray()), System.Security.Cryptography.CryptoConfig.MapNameToOID(alg), signature);
                }
            }
        }

        /// <summary>
        /// Reads only the file's metadata to get its public key token, without loading it as an
        /// assembly. Returns null when the file cannot be opened or its headers read, has no
        /// metadata, or has no usable public key.
        /// </summary>
        public static string GetAssemblyKey(string filename)
        {
            bool opened = true;
            string key = null;
            System.Reflection.PortableExecutable.PEReader pe = null;
            try
            {
                using (FileStream stream = File.OpenRead(filename))
                {
                    // PrefetchMetadata copies the headers and metadata into memory, which keeps
                    // the reader usable after the using block closes the stream.
                    pe = new System.Reflection.PortableExecutable.PEReader(stream, System.Reflection.PortableExecutable.PEStreamOptions.PrefetchMetadata);
                }
            }
            catch
            {
                opened = false;
            }
            if (opened)
                if (pe.HasMetadata)
                {
                    MetadataReader metadataReader = pe.GetMetadataReader();
                    key = FormatPublicKeyToken(metadataReader.GetAssemblyDefinition().PublicKey, metadataReader);
                    metadataReader = null;
                }
            pe?.Dispose();
            pe = null;
            return key;
        }

        /// <summary>
        /// Problems with single files never throw: open failures, metadata errors and load errors
        /// each add one entry to Errors. A missing folder gives a single error and an empty Loaded
        /// list.
        /// </summary>
        public static LoadPluginsResult LoadPlugins(string filemask, string baseclass, string path = @".\mods")
        {
            LoadPluginsResult res = new LoadPluginsResult();
            // Only a leading .\ is rebased on the application base directory, so the default
            // points to a mods folder beside the application; other relative paths resolve against
            // the current directory.
            if (path.StartsWith(@".\"))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(2));
            if (Directory.Exists(path))
            {
                // GetCallingAssembly is the assembly whose code called LoadPlugins, so the token
                // each plugin must carry depends on the caller.
                string key_core = GetPublicKeyToken(Assembly.GetCallingAssembly().GetName().GetPublicKey());
                foreach (var file in Directory.GetFiles(path, filemask, SearchOption.AllDirectories))
                {
                    System.Reflection.PortableExecutable.PEReader pe = null;
                    try
                    {
                        using (FileStream stream = File.OpenRead(file))
                        {
                            pe = new System.Reflection.PortableExecutable.PEReader(stream, System.Reflection.PortableExecutable.PEStreamOptions.PrefetchMetadata);
                        }
                    }
                    catch (Exception e)
                    {
                        res.Errors.Add(new Exception("Ошибка при загрузке: " + file + ": " + e.Message, e));
                        // A file that cannot be opened as a PE image is skipped before the try
                        // below, so its finally never runs with a null reader.
                        continue;
                    }

                    bool ok = false;
                    try
                    {
                        if (pe.HasMetadata)
                            if (pe.PEHeaders.IsDll)
                            {
                                MetadataReader metadataReader = pe.GetMetadataReader();
                                string key = FormatPublicKeyToken(metadataReader.GetAssemblyDefinition().PublicKey, metadataReader);
                                // The token check runs first, and the signature check, which
                                // rereads the whole file, runs only for files that already carry
                                // the caller's token.
                                if ((key != null) && (key == key_core) && VerifyStrongName(file, pe.PEHeaders, metadataReader.GetBlobBytes(metadataReader.GetAssemblyDefinition().PublicKey)))
                                {
                                    foreach (TypeDefinitionHandle typeHandle in metadataReader.TypeDefinitions)
                                    {
                                        TypeDefinition type = metadataReader.GetTypeDefinition(typeHandle);
                                        string typename = metadataReader.GetString(type.Name);
                                        // Only a base class referenced from another assembly has a
                                        // TypeReference handle; a base defined in the same file is
                                        // a TypeDefinition and is not matched.
                                        if (type.BaseType.Kind == HandleKind.TypeReference)
                                        {
                                            TypeReference typeref = metadataReader.GetTypeReference((TypeReferenceHandle)type.BaseType);
                                            string basetypename = metadataReader.GetString(typeref.Name).ToLower();
                                            string basetypens = metadataReader.GetString(typeref.Namespace).ToLower();
                                            // Both sides are lowercased, so baseclass
                                            // "Lordetra.Core.PluginBase" matches namespace
                                            // "lordetra.core" with name "PluginBase"; a reference
                                            // with an empty namespace compares as ".name".
                                            if (baseclass.ToLower() == basetypens + "." + basetypename)
                                            {
                                                ok = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (ok)
                                {
                                    try
                                    {
                                        // A load failure is recorded under the bare file name
                                        // rather than the full path.
                                        Assembly.LoadFile(file);
                                        res.Loaded.Add(file);
                                    }
                                    catch (Exception e)
                                    {
                                        res.Errors.Add(new Exception(Path.GetFileNameWithoutExtension(file) + ": " + e.Message, e));
                                    }
                                }
                                metadataReader = null;
                            }
                    }
                    catch (Exception e)
                    {
                        res.Errors.Add(new Exception("Ошибка при загрузке: " + file + ": " + e.Message, e));
                    }
                    finally
                    {
                        pe.Dispose();
                    }
                }
            }
            else
                res.Errors.Add(new Exception("Директория " + path + " не существует"));
            return res;
        }
    }
}
