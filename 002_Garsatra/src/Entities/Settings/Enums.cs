/*
 * Declares the settings enumerations in Entities.Settings. Each enum is an independent set of
 * named constants, with no shared state and no required call order. Many members carry explicit
 * values, so the number behind a name, not only the name, defines each member.
 */
namespace Entities.Settings
{
    /// <summary>
    /// Numbering starts at 1, so default(ActionAfterScreenShot), which is 0, matches none of the
    /// five named members.
    /// </summary>
    public enum ActionAfterScreenShot {
        OpenGarsatraEditor = 1,
        OpenExternalEditor = 2,
        SaveScreenShot = 3,
        UploadScreenShot = 4,
        CopyToClipboard = 5
    }

    public enum ActionAfterUpload
    {
        /// <summary>
        /// Idle is 0, so an unset ActionAfterUpload value equals Idle.
        /// </summary>
        Idle=0,
        CopyUrlPage = 1,
        CopyUrlImage = 2,
        CopyImage = 3,         
    }

    /// <summary>
    /// The values jump from 0 to 5, so any other integer cast to this type matches neither name.
    /// </summary>
    public enum ActionOnDropZone
    {
        Share = 0,
        Editor = 5
    }

    public enum ActionOnSecondLaunch
    {
        ShowNotification = 0,
        StartCrop = 1,
        FullscreenShot = 2
    }

    public enum Dictionary 
    {  
        English = 0,
        Russian = 1
    }

    public enum FileFormatExtension
    {
        Png = 0,
        Jpg = 1
    }

    public enum LineStyle
    {
        Solid=0,
        Dashed = 1
    }

    public enum GarsatraLinkType 
    {
        UrlPage = 1,
        UrlDirect = 2
    }

    public enum SettingsMenu
    {
        General = 0,
        Advanced = 1,
        Interface = 2,
        Editor = 3,
        Video = 4,
        Hotkeys = 5,
        Accounts = 6,
        About = 7,
        Feedback = 8,
        Help = 9        
    }

    /// <summary>
    /// Each level doubles the one before: 4000000, then 8000000, then 16000000.
    /// </summary>
    public enum VideoQuality{
        Low= 4000000,
        Medium= 8000000,
        High=16000000 
    }

    public enum VideoFps{
        SlideShow=5, 
        Low=10,
        Medium= 15,
        High=30,
        Ultra=60
    }

    public enum SFTPKeyResponses{
        PasswordRequired=0,
        WrongPassword=1 ,
        WrongFormat=2 ,
        WrongPath=3 ,
        Accepted=4
    }

    public enum ServicesMenu
    {        
        Garsatra = 0,
        SFTP = 1,
        FTPS = 2,
        FTP = 3,
        GoogleDrive=4,
        WebDAV=5,
        AmazonS3=6,
        S3Compatible=7,
        DigitalOcean =8,
        Youtube=9,
        Box=10
    }

    public enum SideBarPositions
    {
        Top=0,
        Bottom=1,
        Left=2,
        Right=3
    }

    public enum SideBarStates
    {
        Pinned=0,
        Floated=1,
        Hidden=2
    }

    public enum SnippingToolMode
    {
        Common=0,
        Light=1
    }

    /// <summary>
    /// No values are given, so members count up from 0 in declaration order, making Unknown equal
    /// 5; inserting or reordering members renumbers every later one.
    /// </summary>
    public enum UpdaterActions
    {
        AddFile,
        RemoveFile,
        UpdateFramework,
        RunMsi,
        RunExe,
        Unknown
    }
}
