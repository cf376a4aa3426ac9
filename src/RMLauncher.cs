using System.Collections;
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO.Compression;
using System.Diagnostics;


/// <summary>
/// Checks the published launcher version and updates across two launches. The new build is
/// downloaded to the temp folder, flagged and started there. That copy then replaces the installed
/// folder and starts the installed build.
/// </summary>
public class RMLauncher : MonoBehaviour
{
    [Header("Extra")]
    public GameObject Target;
    Player _player;

    public GameObject Button_Games;

    [Header("Launcher")]
    public string Download_Launch_Version;
    public Text Launcher_Version;
    string Published_Version;

    public string Download_new_Launcher;
    public Slider Patcher;
    UnityWebRequest New_Download;
    public Text Kb;
    string Files_Name;
    string Dest_File;

    [Header("Extra Link")]
    public string Web_Site;
    public string News_1;
    public string News_2;
    public string Social_1;
    public string Social_2;
    public string Social_3;

    void Start()
    {
        // Cambia el texto de "Patch : 0 kb" a Current Version//////////////////////////////////
        Kb.text = "Current Version";

        // Resolucion para la Pantalla//////////////////////////////////
        Screen.SetResolution(1920, 1080, false);

        // Obtiene el Script//////////////////////////////////
        _player = Target.GetComponent<Player>();
    }

    /// <summary>
    /// Called by Player.Start once the save file is loaded or created, so _player holds the saved
    /// values here.
    /// </summary>
    public void AfterStart()
    {
        // Muestra la versión del Launcher Actual//////////////////////////////////
        Launcher_Version.text = _player.Version_Launcher;
        // The flag is saved just before the temp build is started, so this branch is meant to run
        // in that process. Deleting the installed folder first drops files the new build no longer
        // has.
        if (_player.New_Launcher == true)
        {
            // Borra la Carpeta de del Launcher//////////////////////////////////
            Directory.Delete("C:/Program Files/VelraRix/RMLauncher", true);

            // Crea la Carpeta de del Launcher//////////////////////////////////
            Directory.CreateDirectory("C:/Program Files/VelraRix/RMLauncher");


            // Busca todos los Files que va a copiar//////////////////////////////////
            string[] _Update_Files = Directory.GetFiles("C:/Program Files/VelraRix/temp/VelraRix-Test", "*", SearchOption.AllDirectories);

            // Busca el porcentaje de las los datos que va a extraer//////////////////////////////////
            Patcher.maxValue = _Update_Files.Length * 100;

            // Copia los archivos//////////////////////////////////
            foreach (string _Update_File in _Update_Files)
            {
                // Genera la ruta//////////////////////////////////
                Files_Name = _Update_File.Substring("C:/Program Files/VelraRix/temp/VelraRix-Test/".Length);
                // Cutting the source prefix plus one separator leaves the path relative to the
                // build, which is then placed under the installed folder.
                Dest_File = Path.Combine("C:/Program Files/VelraRix/RMLauncher", Files_Name);
                // GetFiles returns a flat list, so each file's subfolder is recreated. This does
                // nothing when the folder already exists.
                Directory.CreateDirectory(Path.GetDirectoryName(Dest_File));
                File.Copy(_Update_File, Dest_File, true);

                // Pasa el patcher a la siguiente parte//////////////////////////////////
                Patcher.value += 1;

                // Muestra el progreso de la extracción//////////////////////////////////
                Kb.text = "Patch Extraction : " + ((int)(Patcher.value * 100f)).ToString() + " %";
            }

            // Abre El Ejecutable para arrancar el update//////////////////////////////////
            var StartInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = "C:/Program Files/VelraRix/RMLauncher/RMLauncher.exe",
                Verb = "runas",
            };
            // runas asks for elevation, which writing under Program Files needs. Clearing the flag
            // and saving afterwards keeps later starts from copying again.
            Process.Start(StartInfo);


            // Debe estar en false//////////////////////////////////
            _player.New_Launcher = false;

            // Guarda los datos//////////////////////////////////            
            _player.SavePlayer();

            // Cierra el launcher//////////////////////////////////
            Application.Quit();
        }
        // Borra la carpeta temporal//////////////////////////////////
        else if (Directory.Exists("C:/Program Files/VelraRix/temp"))
        {
            // Borra la carpeta temporal//////////////////////////////////
            File.Delete("C:/Program Files/VelraRix/temp/Launcher.zip");
            // On a normal start, leftovers of a finished update are removed. File.Delete above
            // raises no error when the zip is already gone.
            if (Directory.Exists("C:/Program Files/VelraRix/temp/VelraRix-Test"))
            {
                Directory.Delete("C:/Program Files/VelraRix/temp/VelraRix-Test", true);
            }
        }
        // Busca la versión del Launcher disponible//////////////////////////////////
        StartCoroutine(DownloadLauncherVersion());
    }

    /// <summary>
    /// Downloads the version archive into the installed folder and reads the text file inside it.
    /// On a failed request nothing further runs, so this path does not enable the games button.
    /// </summary>
    IEnumerator DownloadLauncherVersion()
    {
        // Descarga la versión//////////////////////////////////
        UnityWebRequest _Request = new UnityWebRequest(Download_Launch_Version, UnityWebRequest.kHttpVerbGET);

        // Declara la ruta//////////////////////////////////
        _Request.downloadHandler = new DownloadHandlerFile("C:/Program Files/VelraRix/RMLauncher/LauncherVersion.zip");

        // Espera la Operación//////////////////////////////////
        yield return _Request.SendWebRequest();

        if (_Request.result == UnityWebRequest.Result.Success)
        {
            // Borra lo que quedó de la descompresión anterior//////////////////////////////////
            if (Directory.Exists("C:/Program Files/VelraRix/RMLauncher/VelraRix-main"))
            {
                // ExtractToDirectory throws if a file it writes already exists, so the previous
                // extraction must be removed first.
                Directory.Delete("C:/Program Files/VelraRix/RMLauncher/VelraRix-main", true);
            }

            // Descomprime////////////////////////////////// 
            ZipFile.ExtractToDirectory("C:/Program Files/VelraRix/RMLauncher/LauncherVersion.zip", "C:/Program Files/VelraRix/RMLauncher");

            // Carga el archivo////////////////////////////////// 
            string path = "C:/Program Files/VelraRix/RMLauncher/VelraRix-main/LauncherVersion.txt";

            ReadTextFile(path);
        }
    }

    /// <summary>
    /// Only the last line is kept as the published version. An empty file leaves the previous
    /// value. Versions compare as plain strings, so any difference triggers a download.
    /// </summary>
    void ReadTextFile(string _path)
    {
        // Carga el archivo descargado//////////////////////////////////
        StreamReader _Reader = new StreamReader(_path);

        while (!_Reader.EndOfStream)
        {
            Published_Version = _Reader.ReadLine();
        }
        _Reader.Close();

        // Busca diferencias//////////////////////////////////
        if (_player.Version_Launcher != Published_Version)
        {
            // Descarga la nueva versión del Launcher//////////////////////////////////
            StartCoroutine(DownloadNewLauncherVersion());
        }
        else
        {
            // Actualzia el launcher a esta versión//////////////////////////////////
            _player.Version_Launcher = Published_Version;
            Launcher_Version.text = _player.Version_Launcher;
            Button_Games.SetActive(true);
        }
        StartCoroutine(DeleteCheckVersion());
    }

    IEnumerator DeleteCheckVersion()
    {
        yield return new WaitForSeconds(0.1f);
        File.Delete("C:/Program Files/VelraRix/RMLauncher/VelraRix-main/LauncherVersion.txt");
        File.Delete("C:/Program Files/VelraRix/RMLauncher/LauncherVersion.zip");
    }

    /// <summary>
    /// Polls the request every frame instead of yielding on it, so the slider and text follow the
    /// download. A downloadProgress of 0.42 shows as "42 %".
    /// </summary>
    IEnumerator DownloadNewLauncherVersion()
    {
        // Verifica si existe la Carpeta Temporal//////////////////////////////////
        if (!Directory.Exists("C:/Program Files/VelraRix/temp"))
        {
            // Crea la  Carpeta temporal
            Directory.CreateDirectory("C:/Program Files/VelraRix/temp");
        }

        // Descarga el nuevo zip//////////////////////////////////
        UnityWebRequest _Request = new UnityWebRequest(Download_new_Launcher, UnityWebRequest.kHttpVerbGET);

        // Busca la Carpeta Temp donde saldra la descarga//////////////////////////////////
        _Request.downloadHandler = new DownloadHandlerFile("C:/Program Files/VelraRix/temp/Launcher.zip");

        // Guarda la solicitud en New_Download//////////////////////////////////
        New_Download = _Request;

        // Envía la solicitud//////////////////////////////////
        New_Download.SendWebRequest();

        // Ejecución del la descarga//////////////////////////////////
        while (!New_Download.isDone)
        {
            // le da valor al slider dependiendo de lo que falta por descargar//////////////////////////////////
            Patcher.value = New_Download.downloadProgress;

            // Le aniade el texto para poder leer en pantalla el porcentaje//////////////////////////////////
            Kb.text = "Download Patch : " + ((int)(New_Download.downloadProgress * 100f)).ToString() + " %";

            yield return null;
        }
        // The flag and version are saved before quitting so the temp build, which reads the same
        // save file, performs the copy. The version is recorded before the files are installed.
        if (New_Download.result == UnityWebRequest.Result.Success)
        {
            // Descomprime el zip descargado dentro de su carpeta/////////////////////////////////   
            ZipFile.ExtractToDirectory("C:/Program Files/VelraRix/temp/Launcher.zip", "C:/Program Files/VelraRix/temp");
            // The outer archive holds two nested zips. These can only be extracted after it, into
            // the folders they sit in.
            ZipFile.ExtractToDirectory("C:/Program Files/VelraRix/temp/VelraRix-Test/UnityDll.zip", "C:/Program Files/VelraRix/temp/VelraRix-Test");
            ZipFile.ExtractToDirectory("C:/Program Files/VelraRix/temp/VelraRix-Test/RMLauncher_Data/sharedassets0.assets.resS.zip", "C:/Program Files/VelraRix/temp/VelraRix-Test/RMLauncher_Data");

            // Indica que el launcher tiene que actualizarse al reiniciarse//////////////////////////////////
            _player.New_Launcher = true;

            // Actualiza la version//////////////////////////////////
            _player.Version_Launcher = Published_Version;

            // Abre El Ejecutable para arrancar el update//////////////////////////////////
            var StartInfo = new ProcessStartInfo
            {
                UseShellExecute = true,
                FileName = "C:/Program Files/VelraRix/temp/VelraRix-Test/RMLauncher.exe",
                Verb = "runas",
            };
            Process.Start(StartInfo);

            // Guarda los datos//////////////////////////////////            
            _player.SavePlayer();

            // Tiempo de espera//////////////////////////////////
            yield return new WaitForSeconds(0.1f);

            // Cierra el launcher//////////////////////////////////
            Application.Quit();
        }
    }

    /// <summary>
    /// Button handlers that open the links set in the inspector.
    /// </summary>
    public void WebSite()
    {
        Application.OpenURL(Web_Site);
    }
    public void News1()
    {
        Application.OpenURL(News_1);
    }

    public void News2()
    {
        Application.OpenURL(News_2);
    }

    public void Facebook()
    {
        Application.OpenURL(Social_1);
    }

    public void Discord()
    {
        Application.OpenURL(Social_2);
    }

    public void Youtube()
    {
        Application.OpenURL(Social_3);
    }
}
