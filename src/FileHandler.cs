/*
 * Opens an existing file or pipe through kernel32 CreateFile and exposes the resulting
 * SafeFileHandle so callers can wrap it in a FileStream; it can also delete a file by path. Open
 * must be called before Handle or Close, because the handle field stays null until then.
 */
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

class FileHandler
{
    const uint GENERIC_READ  = 0x80000000;
    const uint GENERIC_WRITE = 0x40000000;
    const uint OPEN_EXISTING = 3;

    SafeFileHandle handle;

    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern int DeleteFile(string FileName);
    
    [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
    static extern SafeFileHandle CreateFile(string FileName, uint DesiredAccess, uint ShareMode, 
                                               uint SecurityAttributes, uint CreationDisposition,
                                               uint FlagsAndAttributes, int hTemplateFile);

    [DllImport("kernel32", SetLastError = true)]
    unsafe static extern bool ReadFile(SafeFileHandle hFile, void* pBuffer,
                                          int NumberOfBytesToRead,
                                          int* pNumberOfBytesRead, int Overlapped);

    [DllImport("kernel32", SetLastError = true)]
    unsafe static extern bool WriteFile(SafeFileHandle hFile, void* pBuffer,
                                           int NumberOfBytesToWrite,
                                           int* pNumberOfBytesWritten, int Overlapped);

    [DllImport("kernel32", SetLastError = true)]
    static extern bool CloseHandle (int hObject);

    public SafeFileHandle Handle
    {
        get { return handle; }
    }

    public bool Open(string FileName)
    {
        // Asks for read and write access with share mode 0, so no other open of the path succeeds
        // while this handle is held; OPEN_EXISTING makes the call fail rather than create a
        // missing file.
        handle = FileHandler.CreateFile(FileName, FileHandler.GENERIC_READ | FileHandler.GENERIC_WRITE , 0, 0, FileHandler.OPEN_EXISTING, 0, 0);
        return !handle.IsInvalid;
    }

    public int Delete(string fName)
    {
        
        return DeleteFile(fName);

    }
    public void Close()
    {
        handle.Close();
    }
} // FileHandler
