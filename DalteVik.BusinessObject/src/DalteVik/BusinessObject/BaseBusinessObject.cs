using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using DalteVik.Helper;
using System.Threading;

namespace DalteVik.BusinessObject
{
    /// <summary>
    /// This class represents the base class to all classes within this namesapce.
    /// All the properties defined are internal to this library because they are not
    /// recommended to be used outside of this entity.
    /// There will be public properties defined to expose functionality - the methods.
    /// <seealso cref="InternalBusinessObject"/>
    /// <seealso cref="BaseBusinessObjectCollection{T, U}"/>
    /// </summary>
    public class BaseBusinessObject<T> : InternalBusinessObject where T : InternalBusinessObject, new()
    {
        private BusinessObjectDetail bod;
        private ParameterHelper _parameterHelper;

        /// <summary>
        /// Default constructor intended for internal used only, usually for serializing purposes.
        /// </summary>
        internal BaseBusinessObject() : this(BusinessObjectType.Invalid, 0, string.Empty) { }

        /// <summary>
        /// Constructor that initializes the business object.
        /// </summary>
        /// <param name="Type">The type of business object (an enum type)</param>
        /// <param name="Version">The version number</param>
        /// <param name="Name">The name</param>
        public BaseBusinessObject(BusinessObjectType Type, int Version, string Name)
        {
            bod = new BusinessObjectDetail(this, Type, Version, Name);
            _parameterHelper = new ParameterHelper(base.Parameters);
        }

        /// <summary>
        /// Stores the object into an external memory storage location.
        /// </summary>
        /// <param name="DataFolder">The external data folder to write to</param>
        /// <returns>True if the operation is successful, otherwise False</returns>
        internal bool Save(string DataFolder, string BucketId)
        {
            try
            {
                for (int i = 0; i <= 3; )
                {
                    try
                    {
                        lock (this)
                        {
                            string FolderName = Path.Combine(PathHelper.GetProductSubFolderPath(DataFolder), BucketId);
                            if (!Directory.Exists(FolderName))
                            {
                                Directory.CreateDirectory(FolderName);
                            }

                            string TempFile = PathHelper.GetTempFileName();
                            string FileName = Path.Combine(FolderName, this.GetType().Name + ".xml");
                            File.WriteAllText(TempFile, this.ToString());

                            bool blFileIsSame = CompareFiles(TempFile, FileName);
                            if (!blFileIsSame)
                            {
                                if (File.Exists(FileName) &&
                                    (File.GetLastWriteTime(FileName) >= File.GetLastWriteTime(TempFile) ||
                                    File.GetLastWriteTime(FileName).ToString("yyyyMMddHHmmss") == File.GetLastWriteTime(TempFile).ToString("yyyyMMddHHmmss")))
                                {
                                    File.SetLastWriteTime(TempFile, File.GetLastWriteTime(FileName).AddSeconds(1));
                                }

                                File.Copy(TempFile, FileName, true);
                            }
                            File.Delete(TempFile);
                            return true;
                        }
                    }
                    catch (IOException ioe)
                    {
                        i++;
                        if (i <= 3)
                        {
                            Thread.Sleep(i * 1000);
                        }
                        else
                        {
                            EagleLog.Write(ioe.ToString());
                            return false;
                        }
                    }
                }
                return false;
            }
            catch (Exception e)
            {
                EagleLog.Write(e);
                return false;
            }
        }

        internal bool CompareFiles(string File1, string File2)
        {
            try
            {
                // Determine if the same file was referenced two times.
                if (File1 == File2)
                    return true;

                // Check if both files exist and return false if some file doesn't exist
                if (!File.Exists(File1))
                    return false;
                if (!File.Exists(File2))
                    return false;

                // Open the two files.
                using (FileStream fs1 = new FileStream(File1, FileMode.Open))
                using (FileStream fs2 = new FileStream(File2, FileMode.Open))
                {
                    // Check the file sizes. If they are not the same, the files 
                    // are not the same.
                    if (fs1.Length != fs2.Length)
                        return false;

                    int file1byte;
                    int file2byte;
                    do
                    {
                        // Read one byte from each file.
                        file1byte = fs1.ReadByte();
                        file2byte = fs2.ReadByte();
                    }
                    while ((file1byte == file2byte) && (file1byte != -1));

                    // Close the files.
                    fs1.Close();
                    fs2.Close();

                    // Return the success of the comparison. "file1byte" is 
                    // equal to "file2byte" at this point if only if the files are 
                    // the same.
                    return ((file1byte - file2byte) == 0);
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Loads the stored contents of this object from the data folder.
        /// </summary>
        /// <param name="DataFolder">The external data folder to read from</param>
        /// <param name="BucketId">The bucket sub folder</param>
        /// <returns>The stored XML, or an empty string if nothing could be read</returns>
        internal string Load(string DataFolder, string BucketId)
        {
            string strFileDateTime = null;
            return Load(DataFolder, BucketId, out strFileDateTime);
        }

        internal string Load(string DataFolder, string BucketId, out string FileDateTime)
        {
            FileDateTime = null;            
            try
            {
                string FolderName = Path.Combine(PathHelper.GetProductSubFolderPath(DataFolder), BucketId);
                if (!Directory.Exists(FolderName))
                {
                    Directory.CreateDirectory(FolderName);
                }

                string FileName = Path.Combine(FolderName, this.GetType().Name + ".xml");
                if (File.Exists(FileName))
                {
                    FileDateTime = File.GetLastWriteTime(FileName).ToString();
                }
                return LoadFile(FileName);
            }
            catch 
            {
                return string.Empty;
            }
        }

        internal void Delete(string DataFolder, string BucketId)
        {
            try
            {
                string FolderName = Path.Combine(PathHelper.GetProductSubFolderPath(DataFolder), BucketId);
                if (Directory.Exists(FolderName))
                {
                    string FileName = Path.Combine(FolderName, this.GetType().Name + ".xml");
                    if (File.Exists(FileName))
                    {
                        File.Delete(FileName);
                    }
                }
            }
            catch { }
        }

        internal string LoadFile(string file)
        {
            if (File.Exists(file))
            {
                for (int i = 0; i <= 3; )
                {
                    try
                    {
                        return File.ReadAllText(file);
                    }
                    catch (IOException)
                    {
                        i++;
                        if (i <= 3)
                        {
                            Thread.Sleep(i * 1000);
                        }
                    }
                }
                return string.Empty;
            }
            else
            {
                return string.Empty;
            }
        }

        private static DateTime lastErrorDT = DateTime.MinValue;
        private static object lastErrorLocker = new object();
        internal void LoadInternal(InternalBusinessObject ibo)
        {
            InternalBusinessObject.CopyInternal(ibo, this);
            _parameterHelper = new ParameterHelper(ibo.Parameters);
        }

        public BusinessObjectDetail BusinessObjectDetail
        {
            get 
            {
                return bod; 
            }
        }

        internal string Id
        {
            get { return bod.InstanceId; }
            set { bod.InstanceId = value; }
        }

        internal BusinessObjectType Type { get { return bod.Type; } }

        internal int Version { get { return bod.Version; } }

        internal string Name { get { return bod.Name; } }

        protected internal ParameterHelper Parameters { get { return _parameterHelper; } }
    }

    public class BusinessObjectDetail
    {
        private InternalBusinessObject _base;
        /// <summary>
        /// Creates the detail view over the supplied business object.
        /// </summary>
        /// <param name="Base">The business object whose values are exposed</param>
        public BusinessObjectDetail(InternalBusinessObject Base)
        {
            this._base = Base;
        }

        public BusinessObjectDetail(InternalBusinessObject Base, BusinessObjectType Type, int Version, string Name) : this(Base)
        {
            this.InstanceId = Guid.NewGuid().ToString().ToUpper();
            this.Type = Type;
            this.Version = Version;
            this.Name = Name;
        }

        /// <summary>
        /// Returns the business object identifier.
        /// This number can be used to determine whether the object has already been previously defined,
        /// so it is advized not to change from one invocation run to the next because there may be
        /// serious repercussions when doing so.
        /// </summary>
        public string InstanceId 
        { 
            get { return _base.Id; }
            internal set { _base.Id = value; }
        }

        /// <summary>
        /// The type of business object, or Invalid if the stored value is not a known type.
        /// </summary>
        public BusinessObjectType Type 
        { 
            get 
            {
                if (Enum.IsDefined(typeof(BusinessObjectType), _base.Type)) 
                { 
                    return (BusinessObjectType)_base.Type; 
                } 
                else
                {
                    return BusinessObjectType.Invalid;
                }
            } 
            internal set { _base.Type = (int)value; }
        }

        /// <summary>
        /// It is to indicate the version of the specified business object.
        /// </summary>
        public int Version
        {
            get { return _base.Version; }
            internal set { _base.Version = value; }
        }
        /// <summary>
        /// It is to indicate the name of the specified business object.
        /// </summary>
        public string Name
        {
            get { return _base.Name; }
            internal set { _base.Name = value; }
        }
    }

    public class BaseBusinessObjectCollection<T, U> : BaseBusinessObject<T> where T : InternalBusinessObject, new() where U : BaseBusinessObject<U>, new()
    {
        /// <summary>
        /// Default constructor intended for internal used only, usually for serializing purposes.
        /// </summary>
        internal BaseBusinessObjectCollection() { }

        public BaseBusinessObjectCollection(BusinessObjectType Type, int Version, string Name) : base(Type, Version, Name) { }

        public void Add(string Key, U Value)
        {
            Value.Id = Key;
            if (BusinessObjects.ContainsKey(Value.Id))
            {
                BusinessObjects[Value.Id] = Value;
            }
            else
            {
                BusinessObjects.Add(Value.Id, Value);
            }
        }

        public void Add(U Value)
        {
            Add(Value.Id, Value);
        }

        public bool Contains(string Id)
        {
            return BusinessObjects.ContainsKey(Id);
        }

        public U Get(string Id)
        {
            bool containsKey = BusinessObjects.ContainsKey(Id);
            if (containsKey)
            {
                U obj = new U();
                obj.LoadInternal(BusinessObjects[Id]);
                return obj;
            }
            else
            {
                return default(U);
            }
        }

        public List<U> GetAll()
        {
            List<U> Retval = new List<U>();
            foreach (InternalBusinessObject i in BusinessObjects.Values)
            {
                Retval.Add(this.Get(i.Id));
            }
            return Retval;
        }

        public void Remove(string Id)
        {
            if (BusinessObjects.ContainsKey(Id))
            {
                BusinessObjects.Remove(Id);
            }
        }
    }
}
