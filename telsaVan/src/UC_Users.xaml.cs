/*
 * Lists users with their shortened device ids and lets the user add, refresh and remove users or
 * open the photo export. The ClP_Users presenter is created with this control as its I_Users view.
 * vrcUsers is assigned only by the UsersList setter, and FillForm appends one UC_UserListItem per
 * user to lbxUsers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using telsaVan.Business;
using telsaVan.Entity;
using telsaVan.Interface;
using telsaVan.Presenter;
using telsaVan.Utilities;
using telsaVan.View;

namespace telsaVan
{
    public partial class UC_Users : UserControl, I_Users
    {
        List<ClE_User> vrcUsers;
        readonly ClP_Users vrcPresenter;
        public UC_Users()
        {
            this.InitializeComponent();
            this.vrcPresenter = new ClP_Users(this);
            try
            {
                this.vrcPresenter.GetUsers();
                this.DataContext = this;
                this.FillForm(this.vrcUsers);
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
        public List<ClE_User> UsersList { set { this.vrcUsers = value; } }
        public void FillForm(List<ClE_User> vrpUsers)
        {
            foreach (ClE_User user in vrpUsers)
            {
                UC_UserListItem item = new UC_UserListItem(user.UserId);
                item.txtUserName.Text = user.UserName;
                if (!String.IsNullOrEmpty(user.DeviceId))
                {
                    // An id of 16 or more characters keeps its first 16 characters and gets
                    // "(...)": a 30-character id loses 14 characters from index 16. An id of
                    // exactly 16 characters stays whole but still gets the suffix, and users
                    // without a device leave the box as the template sets it.
                    if (user.DeviceId.Length > 15)
                        item.txtDeviceId.Text = user.DeviceId.Remove(16, user.DeviceId.Length - 16) + "(...)";
                    else
                        item.txtDeviceId.Text = user.DeviceId;
                }
                this.lbxUsers.Items.Add(item);
            } //foreach
        }
        internal void RemoveUser(UC_UserListItem vrpItem)
        {
            try
            {
                // Removes the user only through ClM_Users, with no server call; the row is taken
                // out only if that call succeeds.
                ClM_Users.RemoveUser(vrpItem.UserId);
                lbxUsers.Items.Remove(vrpItem);
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
        internal void RefreshUsers()
        {
            this.lbxUsers.Items.Clear();
            try
            {
                this.vrcPresenter.GetUsers();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
            // If GetUsers throws, vrcUsers keeps its earlier value, so the previous users are
            // shown again; if it is null, the list stays empty.
            if (this.vrcUsers != null)
                this.FillForm(this.vrcUsers);
        }
        private void imgAdd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                W_DeviceUserItem w = new W_DeviceUserItem();
                w.Owner = Application.Current.MainWindow;
                w.ShowDialog();
                // The list is refreshed after the window closes, whatever its result.
                this.RefreshUsers();
            }
            catch (Exception ex)
            {
                Cl_Common.DisplayError(ex);
            }
        }
        private void imgRefesh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.RefreshUsers();
        }

        private void imgPhotos_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            W_PhotoExport w = new W_PhotoExport(-1);
            w.Owner = Application.Current.MainWindow;
            w.ShowDialog();
        }
    }
}
