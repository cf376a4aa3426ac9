/*
 * Creates the save folder and a first save if the save file is missing, or otherwise loads the
 * saved launcher version and update flag. It then calls the launcher's AfterStart, which reads
 * both fields.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class Player : MonoBehaviour
{
    RMLauncher _launcher;
    public GameObject Target;


    public string Version_Launcher;
    public bool New_Launcher;

    void Start()
    {
        // Obtiene el Script//////////////////////////////////
        _launcher = Target.GetComponent<RMLauncher>();

        // Verifica si existe el Archivo y Carpeta para guardar//////////////////////////////////
        if (!File.Exists("C:/Program Files/VelraRix/rzz/player.rzz"))
        {
            Directory.CreateDirectory("C:/Program Files/VelraRix/rzz");
            // The first save writes whatever the two fields hold at this point.
            SavePlayer();
        }
        // Carga los Datos//////////////////////////////////
        else
        {
            LoadPlayer();
        }

        // Funcion inicial//////////////////////////////////
        _launcher.AfterStart();
    }

    public void SavePlayer()
    {
        SaveSystem.SavePlayer(this);
    }

    public void LoadPlayer()
    {
        // SaveSystem returns null when the file is missing; Start only calls this after checking
        // that the file exists.
        PlayerData data = SaveSystem.LoadPlayer();
        Version_Launcher = data.Version_Launcher;
        New_Launcher = data.New_Launcher;
    }
}
