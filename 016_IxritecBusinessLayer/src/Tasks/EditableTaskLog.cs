using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.BusinessLayer.Tasks.Repository;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;


namespace Ixritec.BusinessLayer.Tasks
{
    /// <summary>
    /// Záznam o zpracování úkoldu připravený k editaci
    /// </summary>
    public class EditableTaskLog : TaskLog, INotifyPropertyChanged
    {
        #region DotNet

        /// <summary>
        /// Zjednodušený konstruktor
        /// Jeho použití je implementováno v TaskLogCollection,
        /// </summary>
        /// <param name="task"></param>
        /// <param name="user"></param>
        internal EditableTaskLog(Task task, User user)
            : base(task, user.UserInternalId)
        {
        }

        /// <summary>
        /// Konstruktor, se zadaným stávajícím objektem
        /// Jeho použití je implementováno v TaskLogCollection,
        /// kde se provádí postupné opisování stávajících záznamů z databáze
        /// </summary>
        /// <param name="task"></param>
        /// <param name="user"></param>
        /// <param name="taskLog"></param>
        internal EditableTaskLog(Task task, User user, TaskLog taskLog)
            : base(taskLog, user.UserInternalId)
        {
        }

        #endregion 


        /// <summary>
        /// Událost propertyChanged - implementuje interface INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Vrátí false (tento log nelze jen číst, protože je připravený k editaci)
        /// </summary>
        internal override bool IsReadOnly
        {
            get
            {
                // Always false, so this log is treated as editable.
                return false;
            }
        }

       
        /// <summary>
        /// Změní stav zpracování úkolu
        /// </summary>
        /// <param name="status"></param>
        public void SetStatus(TaskStatus status)
        {
            // This only changes the status in memory. The log is saved only after the assigned
            // object is saved.
            Status = status;
        }

        /// <summary>
        /// Vrátí formulář pro vyplnění z definice vztažené k činnosti
        /// Pokud se Task chce zpracovat později, hodnota zpracování se dá uložit do tohoto logu
        /// Tato metoda umožní pak zobrazit již zpracovaný formulář ve zprávovacím formuláři
        /// Vrací přímo FormAnswer, protože formulář pro vyplnění smí být jen jeden
        /// </summary>
        /// <returns></returns>
        public FormAnswer GetForm()
        {
            FormAnswer form = null;
            // With no form definition for the task, null is returned and nothing is subscribed.
            FormDefinition database = Task.GetFormDefinition();
            if (database != null)
            {
                if (RefValue != null)
                {
                    // při editaci celého log záznamu, nebo při jeho znovuotevření, pokud je to
                    // již vyplněný formulář, bude vrácen Read Only
                    // nebo se může vyplnit nově
                    database.Answers.LoadItems();
                    form = database.Answers.GetFormAnswer((int)RefValue);

                    // pokud je formulář vyplňovací, může mít zde nastavovanou událost AfterSave
                    // je log připojen k formuláři
                    if (form != null && !form.IsReadOnly)
                    {
                        // Only editable answers are subscribed, because a read-only answer is
                        // never saved again.
                        form.AfterSaved += AfterFormSaved;
                    }
                }

                // A missing RefValue or an id not found in the answers both lead here. A new form
                // is filled only for a task without a customer. For a customer task this returns
                // null and the activity overload has to be used.
                if (form == null)
                {
                    // Nebyl dodán v logu RefValue -- vyplňuje se nový formulář,
                    // pokud úkol není vázán ke společnosti
                    if (Task.Customer == null)
                    {
                        form = database.Fill();
                        // pokud je formulář vyplňovací, může mít zde nastavovanou událost AfterSave
                        form.AfterSaved += AfterFormSaved;
                    }

                }
                else if (!form.IsReadOnly)
                {
                    // dosud neuložený formulář, stále k editaci
                    AfterFormSaved(form, null);
                }
            }
            return form;
        }

        /// <summary>
        /// Vrátí formulář pro vyplnění z definice vztažené k činnosti
        /// Pokud se Task chce zpracovat později, hodnota zpracování se dá uložit do tohoto logu
        /// Tato metoda umožní pak zobrazit již zpracovaný formulář ve zprávovacím formuláři
        /// Vrací přímo FormAnswer, protože formulář pro vyplnění smí být jen jeden
        /// </summary>
        /// <returns></returns>
        public FormAnswer GetForm(CustomerActivity activity)
        {
            FormAnswer form = null;
            FormDefinition database = Task.GetFormDefinition(activity);
            if (database != null)
            {
                if (RefValue != null)
                {
                    // při editaci celého log záznamu, nebo při jeho znovuotevření, pokud je to
                    // již vyplněný formulář, bude vrácen Read Only
                    // nebo se může vyplnit nově
                    database.Answers.LoadItems();
                    form = database.Answers.GetFormAnswer((int)RefValue);

                    // pokud je formulář vyplňovací, může mít zde nastavovanou událost AfterSave
                    // je log připojen k formuláři
                    if (form != null && !form.IsReadOnly)
                    {
                        form.AfterSaved += AfterFormSaved;

                    }
                }

                // Unlike the overload without an activity, this one always fills a new form when
                // none was found, whether or not the task has a customer.
                if (form == null)
                {
                    // při vyplňování formuláře ke společnosti, je vrácen ke společnosti připravený do tohoto logu
                    form = database.Fill();
                    form.AfterSaved += AfterFormSaved;
                }
                else
                {
                    // již existující formulář
                    AfterFormSaved(form, null);
                }
            }
            return form;
        }


        /// <summary>
        /// Vrátí formulář pro vyplnění z definice vztažené k úkolu
        /// Vrací přímo FormAnswer, protože formulář pro vyplnění smí být jen jeden
        /// </summary>
        /// <returns></returns>
        public FormAnswer GetForm(string temporaryAnswerInternalId)
        {
            FormAnswer form = null;
            FormDefinition database = Task.GetFormDefinition();
            if (database != null)
            {
                // The cost center of the task is used, and the parent cost center when the task
                // has none.
                form = new FormAnswer(temporaryAnswerInternalId, Task.CostCenter ?? Task.ParentCostCenter);
                form.AfterSaved += AfterFormSaved;
                if (!form.IsReadOnly)
                {
                    // dosud neuložený formulář, stále k editaci
                    AfterFormSaved(form, null);
                }
            }
            return form;
        }

        /// <summary>
        /// Vrátí monitoring z definice vztažené k činnosti
        /// Pokud je RefValue=null vrací rozpracovaný z definice MonitoringDefinition
        /// </summary>
        /// <param name="activity"></param>
        /// <returns></returns>
        public IMonitoringAnswer GetMonitoring(CustomerActivity activity)
        {
            IMonitoringAnswer monitoring = null;
            MonitoringDefinition database = Task.GetMonitoringDefinition(activity);
            if (database != null)
            {
                var currentAnswer = database.CurrentAnswer;
                if (RefValue != null)
                {
                    // při editaci celého log záznamu, nebo při jeho znovuotevření, pokud je to
                    // již vyplněný monitoring, bude vrácen Read Only
                    if (currentAnswer != null && currentAnswer.MonitoringAnswerInternalId == RefValue)
                    {
                        monitoring = currentAnswer;
                        ((EditableMonitoringAnswer)monitoring).AfterSaved += AfterMonitoringSaved;
                    }
                    else
                    {
                        database.HistoricalAnswers.LoadItems();
                        monitoring = database.HistoricalAnswers.GetMonitoringAnswer((int)RefValue);
                    }
                }
                else
                {
                    if (currentAnswer != null)
                    {
                        // Nová odpověď monitoringu k dispozici, nebo se monitoring opravoval (EditableMonitoringAnswer)
                        monitoring = currentAnswer;
                        ((EditableMonitoringAnswer)monitoring).AfterSaved += AfterMonitoringSaved;
                    }
                    else
                    {
                        // načtou se pouze odpovědi vyplněné k této činnosti
                        var filter = new HistoricalMonitoringAnswerCollectionFilterBuilder();
                        filter.FilterMonitoringAnswersFilledOn(activity);
                        database.HistoricalAnswers.LoadItems(filter);
                        monitoring = database.HistoricalAnswers.Count > 0
                            ? database.HistoricalAnswers.GetMonitoringAnswerAtIndex(0)
                            : null;
                    }
                }

                if (monitoring == null)
                {
                    // Odpověď nebyla nalezena - vyplňuje se nový monitoring
                    monitoring = database.FillMonitoring();
                    ((EditableMonitoringAnswer)monitoring).AfterSaved += AfterMonitoringSaved;
                }
                else
                {
                    // An answer found here is linked to the log at once, whether it is the current
                    // one or a historical one.
                    AfterMonitoringSaved(monitoring, null);
                }
            }

            return monitoring;
        }


        /// <summary>
        /// Vrátí monitoring z definice vztažené k úkolu 
        /// </summary>
        /// <returns></returns>
        public EditableMonitoringAnswer GetMonitoring(Guid temporaryAnswerInternalId)
        {
            EditableMonitoringAnswer monitoring = null;
            MonitoringDefinition database = Task.GetMonitoringDefinition();
            if (database != null)
            {
                // Here the cost center comes from the monitoring definition, not from the task.
                monitoring = new EditableMonitoringAnswer(temporaryAnswerInternalId, database.CostCenter ?? database.ParentCostCenter);
                monitoring.AfterSaved += AfterMonitoringSaved;
                if (!monitoring.IsReadOnly)
                {
                    // dosud neuložený monitoring, stále k editaci
                    AfterMonitoringSaved(monitoring, null);
                }
            }
            return monitoring;
        }


        /// <summary>
        /// Vrací posudek prodejních míst 
        /// Pokud je v logu zapsán, jde o již uložený posudek načtený z databáze
        /// pokud není uvedena RefValue, vytvoří se nový posudek ke společnosti činnosti
        /// </summary>
        /// <returns></returns>
        public IPosAudit GetPosAudit(CustomerActivity activity)
        {
            IPosAudit posAudit = null;

            // Only the two POS audit commands produce an audit. For any other command this returns
            // null.
            if (Task.Command == TaskCommand.FullPosAudit || Task.Command == TaskCommand.PartialPosAudit)
            {
                if (RefValue != null)
                {
                    // Stored audits are looked up among those of the activity's customer.
                    FinalPosAuditCollection repo = new FinalPosAuditCollection(activity.Customer);
                    repo.LoadItems();
                    posAudit = repo.GetPosAuditByInternalId((int)RefValue);
                }

                if (posAudit == null)
                {
                    // Nebyl dodán v logu RefValue, protože log není rozpracovaný z databáze
                    EditablePosAudit database = null;

                    if (Task.Command == TaskCommand.FullPosAudit)
                    {
                        database = activity.Customer.AddFullPosAudit(activity);
                    }
                    else
                    {
                        // A partial audit needs a POS material type on the task. Without one no
                        // audit is created and null is returned.
                        CodelistItem type = Task.GetPosMaterialType();
                        if (type != null)
                        {
                            // v parcialním mám zadaný typ v Task nastavený posudek
                            database = activity.Customer.AddPartialPosAudit(activity, type);
                        }
                    }
                    if (database != null)
                    {
                        database.AfterSaved += AfterPosAuditSaved;
                        posAudit = database;
                    }
                }
            }
            return posAudit;
        }

        /// <summary>
        /// Vrací posudek prodejních míst 
        /// </summary>
        /// <returns></returns>
        public FinalPosAudit GetPosAudit()
        {
            FinalPosAudit posAudit = null;
            if (Task.Command == TaskCommand.FullPosAudit || Task.Command == TaskCommand.PartialPosAudit)
            {
                if (RefValue != null)
                {
                    // Unlike the activity overload, this one only returns a stored audit, found
                    // through the task's customer. It never creates a new one.
                    FinalPosAuditCollection repo = new FinalPosAuditCollection(Task.Customer);
                    repo.LoadItems();
                    posAudit = repo.GetPosAuditByInternalId((int)RefValue);
                }

            }
            return posAudit;
        }

        /// <summary>
        /// Vrací objednávku z objednávkového listu z definice úkolu
        /// </summary>
        /// <returns></returns>
        public BookingSheetOrder GetBookingSheetOrder(CustomerActivity activity)
        {
            BookingSheetOrder bookingSheetOrder = null;
            if (Task.Command == TaskCommand.BookingSheet)
            {
                if (RefValue != null)
                {
                    BookingSheetOrderCollection repo = new BookingSheetOrderCollection(activity.Customer, User);
                    repo.LoadItems();
                    bookingSheetOrder = repo.GetBookingSheetOrder((int)RefValue);
                }

                // No order is created when the task has no booking sheet definition for the
                // activity, and null is returned.
                if (bookingSheetOrder == null)
                {
                    BookingSheetDefinition definition = Task.GetBookingSheetDefinition(activity);
                    if (definition != null)
                    {
                        // Any definition that is not official is handled as a suggested one.
                        if (definition is OfficialBookingSheetDefinition)
                        {
                            // při uložení proběhne i AfterSaved, která uloží Log a úkol do databáze 
                            var officialBookingSheetOrder = ((OfficialBookingSheetDefinition)definition).Create();
                            // The handler takes the activity given to this call rather than
                            // reading one from the sender, so the lambda captures it.
                            officialBookingSheetOrder.AfterSaved += (sender, args) => AfterBookingSheetOrderSaved(sender, activity);
                            bookingSheetOrder = officialBookingSheetOrder;
                        }
                        else
                        {
                            // při uložení proběhne i AfterSaved, která uloží Log a úkol do databáze 
                            var suggestedBookingSheetOrder = ((SuggestedBookingSheetDefinition)definition).Create();
                            suggestedBookingSheetOrder.AfterSaved += (sender, args) => AfterBookingSheetOrderSaved(sender, activity);
                            bookingSheetOrder = suggestedBookingSheetOrder;
                        }
                    }
                }
            }
            return bookingSheetOrder;
        }

        /// <summary>
        /// Vrací objednávku z objednávkového listu z definice úkolu
        /// </summary>
        /// <returns></returns>
        public BookingSheetOrder GetBookingSheetOrder()
        {
            BookingSheetOrder bookingSheetOrder = null;
            if (Task.Command == TaskCommand.BookingSheet)
            {
                if (RefValue != null)
                {
                    // This overload only loads an existing order, using the task's customer. It
                    // never creates one.
                    BookingSheetOrderCollection repo = new BookingSheetOrderCollection(Task.Customer, User);
                    repo.LoadItems();
                    bookingSheetOrder = repo.GetBookingSheetOrder((int)RefValue);
                }
            }
            return bookingSheetOrder;
        }

        #region Event 

        /// <summary>
        ///  Metoda se volá, jakmile je formulář v TaskLogu uložen - naplní se informace o id odpovědi
        /// </summary>
        private void AfterFormSaved(object sender, EventArgs e)
        {
            RefValue = ((FormAnswer)sender).AnswerInternalId;
            CustomerActivity activity = ((FormAnswer)sender).Activity;
            AfterAssignedObjectSaved(activity);
        }

        /// <summary>
        ///  Metoda se volá, jakmile je monitoring v TaskLogu uložen - naplní se informace o Id odpovědi
        /// </summary>
        private void AfterMonitoringSaved(object sender, EventArgs e)
        {
            var readOnlyMonitoring = ((IMonitoringAnswer)sender).IsReadOnly;
            // IsReadOnly decides the concrete type. Read-only answers are read as
            // HistoricalMonitoringAnswer and editable ones as EditableMonitoringAnswer.
            RefValue = readOnlyMonitoring
                ? ((HistoricalMonitoringAnswer)sender).MonitoringAnswerInternalId
                : ((EditableMonitoringAnswer)sender).MonitoringAnswerInternalId;
            CustomerActivity activity = readOnlyMonitoring
                ? ((HistoricalMonitoringAnswer)sender).Activity
                : ((EditableMonitoringAnswer)sender).Activity;
            AfterAssignedObjectSaved(activity);
        }

        /// <summary>
        ///  Metoda se volá, jakmile je posudek prodejních míst v TaskLogu uložen - naplní se informace o Id uloženého objektu
        /// </summary>
        private void AfterPosAuditSaved(object sender, EventArgs e)
        {
            RefValue = ((FinalPosAudit)sender).PosDetailInternalId;
            CustomerActivity activity = ((FinalPosAudit)sender).Activity;
            AfterAssignedObjectSaved(activity);
        }

        /// <summary>
        ///  Metoda se volá, jakmile je uložena objednávka rozpočkám v TaskLogu uložen - naplní se informace o Id uloženého objektu
        /// </summary>
        private void AfterBookingSheetOrderSaved(object sender, CustomerActivity activity)
        {
            RefValue = ((BookingSheetOrder)sender).BookingSheetOrderInternalId;
            AfterAssignedObjectSaved(activity);
        }

        /// <summary>
        /// Metoda se volá, jakmile je objekt přiřazený k TaskLogu uložen - dokončí úkol a uloží log
        /// </summary>
        /// <param name="activity"></param>
        private void AfterAssignedObjectSaved(CustomerActivity activity)
        {
            // Nothing is stored unless the saved object supplied an id.
            if (RefValue != null)
            {
                // Completion runs only when the status last stored is not yet Completed, so saving
                // the same form, monitoring, audit or order again only updates the referenced id.
                // The task is not completed twice and no second repeat is created. A null StatusDb
                // counts as the enum's default value.
                if (StatusDb.GetValueOrDefault() != TaskStatus.Completed)
                {
                    Status = TaskStatus.Completed;

                    Trip trip = Task.TripPresenter.GetActualRunningTrip(User);
                    // The activity and the running trip may be null, and then null ids are stored
                    // with the log.
                    Task.TaskRepository.SaveTaskLog(Task, this, activity?.GetActivityInternalId(), trip?.TripInternalId, Task.Customer);

                    // jakmile je úkol dokončen, je po dokončení opakován
                    if (Task.IsRecurrentAfterCompletion)
                    {
                        // A repeat is created only here, after the log is saved with Completed
                        // status, so each log produces at most one repeat.
                        Task.TaskRepository.CreateRecurrentTask(Task);
                    }

                    // je potřeba upozornit na dokončení
                    OnPropertyChanged("AfterAssignedObjectSaved");


                }
                else
                {
                    // úkol je již dokončen, aktualizuje se pouze RefId tohoto logu
                    Task.TaskRepository.UpdateRefId(Task, this, (int)RefValue);
                }
            }
        }

        #endregion 

        /// <summary>
        /// Vyvolá událost PropertyChanged
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local first, so a subscriber removed after the null check
            // cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }


}
