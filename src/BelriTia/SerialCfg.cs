/*
 * Saves or loads a sequence of settings in one file using BinaryFormatter. The constructor opens
 * the file for writing, truncating it, or for reading. Each Xfer call then serializes or
 * deserializes one value in file order, so a save and a load must transfer the same values in the
 * same order. Failures never throw; they set m_error, which no shown method clears. Close releases
 * the file.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BelriTia
{
    public class SerialCfg
    {
        public FileStream m_fs;
        public BinaryFormatter m_fmt;
        public Boolean m_write;
        public Boolean m_error;
        public SerialCfg(String fn, Boolean write)
        {
            try
            {
                m_write = write;
                m_fmt = new BinaryFormatter();
                if (write)
                {
                    m_fs = new FileStream(fn, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    m_fs = new FileStream(fn, FileMode.Open, FileAccess.Read);
                }
            }
            catch
            {
                // m_fs stays null here, so each later transfer fails too and sets m_error again.
                m_error = true;
            }
        }
        public void XferFrom<T>(ref T setting)
        {
	        try
            {
                // On failure setting keeps its previous value.
                setting = (T)m_fmt.Deserialize(m_fs);
            }
            catch
            {
                m_error = true;
            }
        }
        public void XferTo<T>(T setting)
	    {
		    try
            {
			    m_fmt.Serialize(m_fs, setting);
            }
            catch
            {
                m_error = true;
            }
	    }

        public void Xfer<T>(ref T setting)
        {
            try
            {
                if (m_write)
                {
                    m_fmt.Serialize(m_fs, setting);
                }
                else
                {
                    setting = (T)m_fmt.Deserialize(m_fs);
                }
            }
            catch (Exception)
            {
                m_error = true;
            }
        }
        public void Close()
        {
            if (m_fs != null)
            {
                m_fs.Close();
            }
        }
    }
}
