/*
 * Holds one session object, a Navireo or a Subiekt, picked by system type, and forwards manager
 * and warehouse-id requests to whichever is set, with Navireo taking precedence. The typed
 * constructor either adopts the process-wide Navireo in Cl_ProgramProperties or connects a new
 * session from Cl_Connection.ConnectionString and the current system user; the parameterless one
 * leaves connecting to the caller. Both Connect methods run Cl_InsERTHelper to fill the GT
 * instance and set vrcMustDispose, which is what makes Dispose end and release the sessions and
 * the GT object. Every manager getter throws ArgumentException until a session exists.
 */
using System;
using elmeTia.Utilities.Log.ExceptionHandler;
using elmeTia.Utilities.Sphere.Utilities;
using elmeTia.Utilities.Utilities;
using InsERT;
using E_InsertSystem = elmeTia.Utilities.MultiSystem.Utilities.E_SystemType;
using E_SphereDocumentType = elmeTia.SystemInterfaces.Document.E_DocumentType;
using E_SphereDocumentSubtype = elmeTia.SystemInterfaces.Document.E_DocumentSubtype;

namespace elmeTia.Utilities.Sphere
{
    public class Cl_Sphere : IDisposable
    {
        private GT vrcOGT;
        private Subiekt vrcSubiekt;
        private Navireo vrcNavireo;

        /// <summary>
        /// Set only by ConnectNavireo and ConnectSubiekt. An instance that adopted the shared
        /// Navireo keeps it false, so Dispose neither ends nor releases anything it holds.
        /// </summary>
        private bool vrcMustDispose;
        /// <summary>
        /// Makes repeated Dispose calls a no-op.
        /// </summary>
        private bool vrcDisposed;

        public Cl_Sphere(E_InsertSystem vrpSystemType)
        {
            SystemType = vrpSystemType;
            vrcOGT = new GT();
            vrcSubiekt = null;
            vrcNavireo = null;

            // Outside the desktop application the Navireo must already be stored in
            // Cl_ProgramProperties.vrsNavireo. It is adopted, not connected, so this instance does
            // not end it.
            if (SystemType == E_InsertSystem.Navireo && !Cl_ProgramProperties.IsDesktopApplication)
            {
                if (Cl_ProgramProperties.vrsNavireo == null)
                {
                    throw new ArgumentException("Nie zainicjalizowano obiektu Navireo.");
                }

                InitializeNavireo(Cl_ProgramProperties.vrsNavireo);
            }
            else if (SystemType == E_InsertSystem.Navireo && Cl_ProgramProperties.IsDesktopApplication)
            {
                if (string.IsNullOrEmpty(Cl_ProgramProperties.SystemUser.Login))
                {
                    throw new ArgumentException(
                        "Nazwa użytkownika w " + typeof (Cl_ProgramProperties).FullName +
                        ".SystemUser.Login nie może być pusta.");
                }

                ConnectNavireo(Cl_Connection.ConnectionString, Cl_ProgramProperties.SystemUser.Login,
                    Cl_ProgramProperties.SystemUser.EncryptedPassword);
            }
            else if (SystemType == E_InsertSystem.Subiekt)
            {
                if (string.IsNullOrEmpty(Cl_ProgramProperties.SystemUser.Login))
                {
                    throw new ArgumentException(
                        "Nazwa użytkownika w " + typeof (Cl_ProgramProperties).FullName +
                        ".SystemUser.Login nie może być pusta.");
                }

                ConnectSubiekt(Cl_Connection.ConnectionString, Cl_ProgramProperties.SystemUser.Login,
                    Cl_ProgramProperties.SystemUser.EncryptedPassword);
            }
            else
            {
                // Any other system type, such as Nexo, is rejected; SystemType has already been
                // set by then.
                throw new ArgumentException("Nieobsługiwany typ systemu.");
            }
        }

        /// <summary>
        /// A Subiekt session that the caller connects itself, with ConnectSubiekt.
        /// </summary>
        public Cl_Sphere()
        {
            // vrcSubiekt and vrcNavireo stay null, so every manager getter throws until
            // ConnectSubiekt or ConnectNavireo runs.
            SystemType = E_InsertSystem.Subiekt;
            vrcOGT = new GT();
        }

        /// <summary>
        /// SuppressFinalize keeps the finalizer from repeating the cleanup after an explicit
        /// Dispose.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        ~Cl_Sphere()
        {
            Dispose(false);
        }

        /// <summary>
        /// The cleanup ignores vrpDisposing, so the finalizer path runs the same steps. A failing
        /// Zakoncz is logged through Cl_EventLogHandler and that object is still released, so one
        /// session's error does not stop the other session's or the GT object's release.
        /// </summary>
        protected virtual void Dispose(bool vrpDisposing)
        {
            if (!vrcDisposed)
            {
                if (vrcMustDispose)
                {
                    if (vrcSubiekt != null)
                    {
                        try
                        {
                            vrcSubiekt.Zakoncz();
                        }
                        catch (Exception vrpException)
                        {
                            var vrlEventLog = new Cl_EventLogHandler(new Cl_ProgramName());
                            vrlEventLog.HandleException(vrpException);
                        }
                        Cl_ComObjectManager.ReleaseObject(vrcSubiekt);
                    }

                    if (vrcNavireo != null)
                    {
                        try
                        {
                            vrcNavireo.Zakoncz();
                        }
                        catch (Exception vrpException)
                        {
                            var vrlEventLog = new Cl_EventLogHandler(new Cl_ProgramName());
                            vrlEventLog.HandleException(vrpException);
                        }
                        Cl_ComObjectManager.ReleaseObject(vrcNavireo);
                    }

                    // The GT instance is released only for sessions this instance connected, after
                    // both sessions are ended.
                    Cl_ComObjectManager.ReleaseObject(vrcOGT);
                }

                vrcMustDispose = false;
            }

            vrcDisposed = true;
        }

        /// <summary>
        /// The GT instance gets the operator pair passed in, but Zaloguj receives the plain
        /// DbUserPassword and Cl_ProgramProperties.SystemUser.Id and Password rather than
        /// vrpOperator and vrpOperatorPassword. vrcMustDispose is set before the Navireo is
        /// created, so if creation or login throws, Dispose still releases whatever was made.
        /// </summary>
        public void ConnectNavireo(string vrpConnectionString, string vrpOperator,
            string vrpOperatorPassword)
        {
            var vrlOGTAdapter = new Cl_InsERTHelper(vrpConnectionString, vrpOperator, vrpOperatorPassword);
            vrlOGTAdapter.InitProperties();
            vrlOGTAdapter.InitGT(vrcOGT);

            vrcMustDispose = true;

            Navireo = new Navireo();

            Navireo.Zaloguj(vrlOGTAdapter.Server, vrlOGTAdapter.Authentication, vrlOGTAdapter.DbUser,
                vrlOGTAdapter.DbUserPassword, vrlOGTAdapter.Database, string.Empty, string.Empty,
                AutentykacjaEnum.gtaAutentykacjaMieszana,
                Cl_ProgramProperties.SystemUser.Id, Cl_ProgramProperties.SystemUser.Password);
        }

        /// <summary>
        /// The Subiekt comes from Uruchom on the GT instance that InitGT just filled, so InitGT
        /// must run first. The returned object is cast to Subiekt and is ended and released by
        /// Dispose.
        /// </summary>
        public void ConnectSubiekt(string vrpConnectionString, string vrpOperator, string vrpOperatorPassword)
        {
            var vrlOGTAdapter = new Cl_InsERTHelper(vrpConnectionString, vrpOperator, vrpOperatorPassword);
            vrlOGTAdapter.InitProperties();
            vrlOGTAdapter.InitGT(vrcOGT);

            vrcMustDispose = true;

            vrcSubiekt = (Subiekt) vrcOGT.Uruchom((int) E_SubiektMode.SbkOpertorSesja, (int) E_SubiektStart.SbkGUI);
        }

        private void InitializeNavireo(Navireo vrpNavireo)
        {
            Navireo = vrpNavireo;
        }

        /// <summary>
        /// Unlike Dispose, an exception from Zakoncz propagates here and skips that object's
        /// release, and neither field is cleared afterwards.
        /// </summary>
        private void Disconnect()
        {
            if (vrcSubiekt != null)
            {
                vrcSubiekt.Zakoncz();
                Cl_ComObjectManager.ReleaseObject(vrcSubiekt);
            }

            if (vrcNavireo != null)
            {
                vrcNavireo.Zakoncz();
                Cl_ComObjectManager.ReleaseObject(vrcNavireo);
            }
        }

        /// <summary>
        /// The manager is read once into a local and released in the finally block, whether a
        /// document is returned or ArgumentException is thrown. Only SI looks at
        /// vrpDocumentSubtype: Basic gives DodajFS, FSzk gives DodajFSzk, and anything else throws.
        /// Every other type ignores it, so AddDocument(GRN, FSzk) still calls DodajPW.
        /// </summary>
        public SuDokument AddDocument(E_SphereDocumentType vrpDokTyp,
            E_SphereDocumentSubtype vrpDocumentSubtype = E_SphereDocumentSubtype.Basic)
        {
            var vrlSuDokumentyManager = SuDokumentyManager;
            try
            {
                switch (vrpDokTyp)
                {
                    case E_SphereDocumentType.WT:
                        return vrlSuDokumentyManager.DodajMM();
                    case E_SphereDocumentType.GRN:
                        return vrlSuDokumentyManager.DodajPW();
                    case E_SphereDocumentType.GIN:
                        return vrlSuDokumentyManager.DodajRW();
                    case E_SphereDocumentType.PO:
                        return vrlSuDokumentyManager.DodajZD();
                    case E_SphereDocumentType.SO:
                        return vrlSuDokumentyManager.DodajZK();
                    case E_SphereDocumentType.WR:
                        return vrlSuDokumentyManager.DodajPZ();
                    case E_SphereDocumentType.WS:
                        return vrlSuDokumentyManager.DodajWZ();
                    case E_SphereDocumentType.SI:
                        switch (vrpDocumentSubtype)
                        {
                            case E_SphereDocumentSubtype.Basic:
                                return vrlSuDokumentyManager.DodajFS();
                            case E_SphereDocumentSubtype.FSzk:
                                return vrlSuDokumentyManager.DodajFSzk();
                            default:
                                throw new ArgumentException("Nieobsłużony podtyp dokumentu w " + typeof (Cl_Sphere).Name);
                        }
                    case E_SphereDocumentType.BoS:
                        return vrlSuDokumentyManager.DodajPA();
                    case E_SphereDocumentType.BoSN:
                        return vrlSuDokumentyManager.DodajPAi();
                    default:
                        throw new ArgumentException("Nieobsłużony typ dokumentu w " + typeof (Cl_Sphere).Name);
                }
            }
            finally
            {
                Cl_ComObjectManager.ReleaseObject(vrlSuDokumentyManager);
            }
        }

        /// <summary>
        /// Same read-use-release pattern as AddDocument, with the stocktaking manager and the given
        /// date.
        /// </summary>
        public IWcDokument AddPartialStocktakingDocument(DateTime vrpDate)
        {
            var vrlManager = InwentaryzacjaManager;
            try
            {
                return vrlManager.Dodaj(vrpDate);
            }
            finally
            {
                Cl_ComObjectManager.ReleaseObject(vrlManager);
            }
        }

        /// <summary>
        /// Navireo wins when CommonObject holds one; otherwise the object is cast to Subiekt.
        /// AddDocument and AddPartialStocktakingDocument release the references they read from
        /// these getters.
        /// </summary>
        public SuDokumentyManager SuDokumentyManager
        {
            get
            {
                if (CommonObject != null)
                {
                    return CommonObject is Navireo
                        ? ((Navireo) CommonObject).SuDokumentyManager
                        : ((Subiekt) CommonObject).SuDokumentyManager;
                }

                throw new ArgumentException("Nie zainicjalizowany obiekt sfery lub navireo.");
            }
        }

        public InwentaryzacjaManager InwentaryzacjaManager
        {
            get
            {
                if (CommonObject != null)
                {
                    return CommonObject is Navireo
                        ? ((Navireo) CommonObject).InwentaryzacjaManager
                        : ((Subiekt) CommonObject).InwentaryzacjaManager;
                }

                throw new ArgumentException("Nie zainicjalizowany obiekt sfery lub navireo");
            }
        }

        public KontrahenciManager KontrahenciManager
        {
            get
            {
                if (CommonObject != null)
                {
                    return CommonObject is Navireo ? ((Navireo) CommonObject).KontrahenciManager : ((Subiekt) CommonObject).KontrahenciManager;
                }

                throw new ArgumentException("Nie zainicjalizowany obiekt sfery lub navireo.");
            }
        }

        public TowaryManager TowaryManager
        {
            get
            {
                if (CommonObject != null)
                {
                    return CommonObject is Navireo
                        ? ((Navireo) CommonObject).TowaryManager
                        : ((Subiekt) CommonObject).TowaryManager;
                }

                throw new ArgumentException("Nie zainicjalizowany obiekt sfery lub navireo.");
            }
        }

        /// <summary>
        /// Only a Navireo session has this manager. A connected Subiekt session throws a different
        /// ArgumentException than an unconnected instance.
        /// </summary>
        public SzanseSprzedazyManager SzanseSprzedazyManager
        {
            get
            {
                if (CommonObject != null)
                {
                    if (CommonObject is Navireo)
                    {
                        return ((Navireo) CommonObject).SzanseSprzedazyManager;
                    }

                    throw new ArgumentException("Szanse sprzedaży są niedostępne w systemie Subiekt.");
                }

                throw new ArgumentException("Nie zainicjalizowany obiekt sfery lub navireo.");
            }
        }

        /// <summary>
        /// MagazynId is cast to int on read. The setter writes to whichever session CommonObject
        /// yields and throws when neither exists.
        /// </summary>
        public Int32 WarehouseID
        {
            get
            {
                if (CommonObject != null)
                {
                    return CommonObject is Navireo ? (int) ((Navireo)CommonObject).MagazynId : (int) ((Subiekt) CommonObject).MagazynId;
                }

                throw new ArgumentException("Nie zainicjalizowany obiekt sfery lub navireo.");
            }
            set
            {
                if (CommonObject != null)
                {
                    if (CommonObject is Navireo)
                    {
                        ((Navireo) CommonObject).MagazynId = value;
                        return;
                    }

                    ((Subiekt) CommonObject).MagazynId = value;
                    return;
                }

                throw new ArgumentException("Nie zainicjalizowany obiekt sfery lub navireo.");
            }
        }

        public Subiekt Subiekt
        {
            get { return vrcSubiekt; }
        }

        public Navireo Navireo
        {
            get { return vrcNavireo; }
            private set { vrcNavireo = value; }
        }

        /// <summary>
        /// Navireo takes precedence when both fields are set. The value is null only before any
        /// connect, which every getter above turns into ArgumentException.
        /// </summary>
        private object CommonObject
        {
            get { return Navireo ?? (object) Subiekt; }
        }

        public E_InsertSystem SystemType { get; private set; }
    }
}
