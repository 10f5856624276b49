/*
 * Creates CloudMailReader instances from either cloud creation parameters or reader creation
 * parameters, passing the key straight to the constructor. When construction throws, the exception
 * is logged through the reader class's static log and null is returned rather than rethrown. The
 * session, deserialisation and path-based overloads throw NotImplementedException, so a reader
 * comes only from the two parameter-object overloads.
 */
using System;
using TORTEZA.MailExaminerCommon;
using TORTEZA.Reader;
using TORTEZA.Reader.Reader2;
using TORTEZA.Reader.Reader2.ICloudReader;

namespace TORTEZA.WebMailReader
{
    public class CloudReaderFactory : ICloudReaderFactory
    {
        public override ICloudReader CreateInstance(CreateCloudParams p_objCreateInstanceParams, string p_strkey)
        {
            // Assigned only after the constructor returns, so it is still null in the catch block
            // and that null is what gets returned.
            CloudMailReader l_objMailBoxReader = null;
            try
            {
                l_objMailBoxReader = new CloudMailReader(p_objCreateInstanceParams, p_strkey);
                return l_objMailBoxReader;
            }
            catch (Exception ex)
            {
                CloudMailReader.m_objLogFile.LogError("CloudReaderFactory", "CreateInstance", ex);
                return l_objMailBoxReader;
            }
        }

        public override IReader2 CreateInstance(CreateParam p_objCreateInstanceParams, string p_strkey)
        {
            CloudMailReader l_objMailBoxReader = null;
            try
            {
                l_objMailBoxReader = new CloudMailReader(p_objCreateInstanceParams, p_strkey);
                return l_objMailBoxReader;
            }
            catch (Exception ex)
            {
                // Logged with the same method name as the other overload, so log entries do not
                // tell the two apart.
                CloudMailReader.m_objLogFile.LogError("CloudReaderFactory", "CreateInstance", ex);
                return l_objMailBoxReader;
            }
        }

        public override object InitialiseSession()
        {
            throw new NotImplementedException();
        }

        public override IReader CreateInstance(DeSerialiseParams p_objDeSerialiseParams, string p_strKey)
        {
            throw new NotImplementedException();
        }

        public override IReader CreateInstance(string p_strSourcePath, string p_strDestFolderPath, string p_strKey)
        {
            throw new NotImplementedException();
        }

        public override IReader CreateInstance(string p_strSourcePath, string p_strDestFolderPath, string p_strFileType, string p_strKey)
        {
            throw new NotImplementedException();
        }
    }
}
